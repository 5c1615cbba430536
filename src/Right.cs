/*
 * Answers permission questions for a user by querying right tables through the Enterprise Library
 * Database returned by DatabaseService.NewDatabase. Row-level rights (brand, customer, warehouse,
 * supplier, company, cost account) map through ReadRightInfo to a table and column pair.
 * ExistsAllRight checks for a '全部' row, and GetRightSQL turns that result into either nothing or
 * an EXISTS filter for the caller's query. Module rights come from RightAdd flags through the
 * IsHaveRight overloads, which all funnel into the four-argument version. GetRightData and
 * ExistModule are standalone lookups against the Right and UIModuleNet tables.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Eip.DAL
{
    /// <summary>
    /// 权限相关函数类
    /// </summary>
    public class Right
    {
        /// <summary>
        /// 权限类型
        /// </summary>
        public enum RightType
        {
            /// <summary>
            /// 品牌
            /// </summary>
            Brand,
            /// <summary>
            /// 客户
            /// </summary>
            Customer,
            /// <summary>
            /// 客户修改权限
            /// </summary>
            CustomerEdit,
            /// <summary>
            /// 仓库
            /// </summary>
            Warehouse,
            /// <summary>
            /// 仓库修改权限
            /// </summary>
            WarehouseEdit,
            /// <summary>
            /// 供应商
            /// </summary>
            Supply,
            /// <summary>
            /// 公司
            /// </summary>
            Company,
            /// <summary>
            /// 科目
            /// </summary>
            CostAccount,
            /// <summary>
            /// 科目修改
            /// </summary>
            CostAccountEdit
        }

        /// <summary>
        /// 用户细化的权限
        /// </summary>
        public enum RightAction
        {
            /// <summary>
            /// 无特别权限
            /// </summary>
            None = 0,
            /// <summary>
            /// 新增
            /// </summary>
            AddNew,
            /// <summary>
            /// 修改
            /// </summary>
            Modify,
            /// <summary>
            /// 删除
            /// </summary>
            DeleteRec,
            /// <summary>
            /// 查看
            /// </summary>
            ReadRec,
            /// <summary>
            /// 过帐
            /// </summary>
            Post
        }

        /// <summary>
        /// 判断是否有全部权限
        /// </summary>
        public static bool ExistsAllRight(RightType rightType, string userNo)
        {
            // Both strings start empty and are filled by ReadRightInfo; a RightType with no case
            // there leaves them empty.
            string rightTable = "";
            string rightField = "";
            ReadRightInfo(rightType, ref rightTable, ref rightField);

            Database db = DatabaseService.NewDatabase();
            // The user holds the all-scope right when the table has a row whose mapped column is
            // exactly '全部'. Only table and column names are formatted in; the user number goes in
            // as a parameter.
            DbCommand cmd = db.GetSqlStringCommand(string.Format("SELECT 1 FROM [{0}] WHERE UserNo = @UserNo AND [{1}] = '全部'", rightTable, rightField));
            db.AddInParameter(cmd, "UserNo", DbType.AnsiString, userNo);
            // ExecuteScalar yields null when no row matches, so any returned value, here always 1,
            // means the right exists.
            object result = db.ExecuteScalar(cmd);
            return result != null;
        }

        /// <summary>
        /// 取得权限的SQL语句
        /// </summary>
        public static string GetRightSQL(RightType rightType, string userNo, string fieldName)
        {
            // The table and column are resolved here for building the fragment; ExistsAllRight
            // resolves them again internally.
            string rightTable = "";
            string rightField = "";
            ReadRightInfo(rightType, ref rightTable, ref rightField);

            // A user with the all-scope right gets an empty string, so the caller's query is left
            // unfiltered.
            if (ExistsAllRight(rightType, userNo))
            {
                return "";
            }
            else
            {
                // Example: Warehouse with fieldName "w.Warehouse_No" gives " AND EXISTS (SELECT 1
                // FROM RightWare WHERE UserNo = @UserNo AND Warehouse_No = w.Warehouse_No)". The
                // leading spaces and AND mean it is appended after an existing WHERE clause.
                // userNo is not bound here, so the caller's command must supply @UserNo itself.
                return string.Format("     AND EXISTS (SELECT 1 FROM {0} WHERE UserNo = @UserNo AND {1} = {2})", rightTable, rightField, fieldName);
            }
        }


        /// <summary>
        /// Maps each listed RightType to its right table and key column through the ref arguments.
        /// The Edit variants share their base type's column but use a separate table, for example
        /// RightCustEdit instead of RightCust. There is no default case.
        /// </summary>
        private static void ReadRightInfo(RightType rightType, ref string rightTable, ref string rightField)
        {
            switch (rightType)
            {
                case RightType.Brand:
                    rightTable = "RightBrand";
                    rightField = "Brand";
                    break;
                case RightType.Supply:
                    rightTable = "RightSupply";
                    rightField = "Supply_No";
                    break;
                case RightType.Company:
                    rightTable = "RightCompany";
                    rightField = "Company_ID";
                    break;
                case RightType.Customer:
                    rightTable = "RightCust";
                    rightField = "Customer_ID";
                   break;
                case RightType.CustomerEdit:
                    rightTable = "RightCustEdit";
                    rightField = "Customer_ID";
                    break;
                case RightType.Warehouse:
                    rightTable = "RightWare";
                    rightField = "Warehouse_No";
                    break;
                case RightType.WarehouseEdit:
                    rightTable = "RightWareEdit";
                    rightField = "Warehouse_No";
                    break;
                case RightType.CostAccount:
                    rightTable = "RightCostAccount";
                    rightField = "CostAccountNo";
                    break;
                case RightType.CostAccountEdit:
                    rightTable = "RightCostAccountEdit";
                    rightField = "CostAccountNo";
                    break;
            }
        }

        /// <summary>
        /// 检查是否有权限
        /// </summary>
        /// <param name="userNo">用户编号</param>
        /// <param name="moduleID">模块编号</param>
        /// <returns>true有权限</returns>
        public static bool IsHaveRight(string userNo, string moduleID)
        {
            // RightAction.None takes the switch's default branch, so any one of the five flags
            // grants access.
            return IsHaveRight(userNo, moduleID, RightAction.None);
        }

        /// <summary>
        /// 检查是否有权限
        /// </summary>
        /// <param name="userNo">用户编号</param>
        /// <param name="moduleID">模块编号</param>
        /// <param name="rightAction">细化出来的权限</param>
        /// <returns>true有权限</returns>
        public static bool IsHaveRight(string userNo, string moduleID, RightAction rightAction)
        {
            // Turns off the "EIP_" fallback lookup.
            return IsHaveRight(userNo, moduleID, rightAction, false);
        }

        /// <summary>
        /// 检查是否有权限
        /// </summary>
        /// <param name="userNo">用户编号</param>
        /// <param name="moduleID">模块编号</param>
        /// <param name="rightAction">细化出来的权限</param>
        /// <param name="isCompatible">是否检查EIP兼容模块</param>
        /// <returns>true有权限</returns>
        public static bool IsHaveRight(string userNo, string moduleID, RightAction rightAction, bool isCompatible)
        {
            // Reads the five action flags for one user and module from RightAdd.
            Database db = DatabaseService.NewDatabase();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT AddNew, Modify, DeleteRec, ReadRec, Post");
            sql.AppendLine("FROM RightAdd");
            sql.AppendLine("WHERE UserNo = @UserNo");
            sql.AppendLine("     AND ModuleID = @ModuleID");
            DbCommand cmd = db.GetSqlStringCommand(sql.ToString());
            db.AddInParameter(cmd, "UserNo", DbType.AnsiString, userNo);
            db.AddInParameter(cmd, "ModuleID", DbType.AnsiString, moduleID);

            bool result;
            // Only the first row returned is read; if several rows match one user and module, the
            // rest are ignored.
            using (IDataReader dr = db.ExecuteReader(cmd))
            {
                // No RightAdd row for this user and module means no right, before any prefixed
                // fallback runs.
                if (!dr.Read())
                {
                    result = false;
                }
                else
                {
                    // A specific action is decided by its own column alone. For example, Modify
                    // returns true only when the Modify column is set, even if every other flag is
                    // set.
                    switch (rightAction)
                    {
                        case RightAction.AddNew:
                            result = FlagToBoolean(dr["AddNew"]);
                            break;
                        case RightAction.Modify:
                            result = FlagToBoolean(dr["Modify"]);
                            break;
                        case RightAction.DeleteRec:
                            result = FlagToBoolean(dr["DeleteRec"]);
                            break;
                        case RightAction.ReadRec:
                            result = FlagToBoolean(dr["ReadRec"]);
                            break;
                        case RightAction.Post:
                            result = FlagToBoolean(dr["Post"]);
                            break;
                        default:
                            // None (or any value not listed) grants access when any one of the
                            // five flags is set. A NULL column reads as false, as in every
                            // case above, so NULL reads as no right.
                            result = FlagToBoolean(dr["AddNew"]) || FlagToBoolean(dr["Modify"]) || FlagToBoolean(dr["DeleteRec"])
                                || FlagToBoolean(dr["ReadRec"]) || FlagToBoolean(dr["Post"]);
                            break;
                    }
                }
            }
            // With isCompatible, a false result retries once with "EIP_" prefixed; the prefixed ID
            // starts with "EIP_", so the recursion stops after one extra query.
            if (!result && isCompatible && !moduleID.StartsWith("EIP_", StringComparison.OrdinalIgnoreCase))
                result = IsHaveRight(userNo, "EIP_" + moduleID, rightAction, isCompatible);
            return result;
        }

        /// <summary>
        /// 将权限标志转为布尔值, 数据库NULL视为无权限
        /// </summary>
        private static bool FlagToBoolean(object flag)
        {
            // The DBNull check runs first and short-circuits, so Convert.ToBoolean never receives
            // DBNull, which it cannot convert. A bit column maps directly, and a numeric flag is
            // true when non-zero.
            return !Convert.IsDBNull(flag) && Convert.ToBoolean(flag);
        }

        /// <summary>
        /// 取得用户权限
        /// </summary>
        /// <param name="userNo">用户编号</param>
        /// <param name="fieldName">权限名称</param>
        /// <returns>用户权限</returns>
        public static object GetRightData(string userNo, string fieldName)
        {
            // Reads one named column from the user's row in the Right table.
            Database db = DatabaseService.NewDatabase();
            StringBuilder sql = new StringBuilder();
            // The column name is bracketed with any "]" doubled, so "a]b" becomes "[a]]b]" and
            // stays one identifier. A null name becomes "[]".
            sql.AppendLine("SELECT [" + (fieldName ?? "").Replace("]", "]]") + "]");
            sql.AppendLine("FROM [Right]");
            sql.AppendLine("WHERE UserNo = @UserNo");
            DbCommand cmd = db.GetSqlStringCommand(sql.ToString());
            db.AddInParameter(cmd, "UserNo", DbType.AnsiString, userNo);

            using (IDataReader dr = db.ExecuteReader(cmd))
            {
                // The value comes from the first matching row, by the name as passed in. It may be
                // DBNull.Value when the column is NULL. The method returns null only when the user
                // has no row at all.
                if (dr.Read()) return dr[fieldName];
                else return null;
            }
        }

        /// <summary>
        /// 检查UI是否存在
        /// </summary>
        /// <param name="moduleID">UI模块号</param>
        /// <returns>true存在,false不存在</returns>
        public static bool ExistModule(string moduleID)
        {
            // Checks whether a module ID is registered in UIModuleNet, independent of any user.
            Database db = DatabaseService.NewDatabase();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT 1");
            sql.AppendLine("FROM UIModuleNet");
            sql.AppendLine("WHERE ModuleID = @ModuleID");
            DbCommand cmd = db.GetSqlStringCommand(sql.ToString());
            db.AddInParameter(cmd, "ModuleID", DbType.AnsiString, moduleID);

            using (IDataReader dr = db.ExecuteReader(cmd))
            {
                // Any matching row means the module exists; its contents are not inspected.
                if (dr.Read()) return true;
                else return false;
            }
        }


    }
}
