/*
 * Runs each public query of Right against a SQLite database file named on the command line and
 * prints every result, so the rights of one user for one module can be checked by hand. It first
 * points the shared DatabaseService settings at the file. It then prints module existence, rights
 * for every RightAction value and the compatible form, and the all-right check and SQL filter for
 * every RightType. If a field name is given, it also prints that field's value.
 */
using System;
using Microsoft.Data.Sqlite;
using Torvoza.Core;
using Torvoza.Eip.DAL;

namespace Torvoza.Eip.DAL.Example
{
    /// <summary>
    /// 示例程序: 对一个 SQLite 数据库文件逐项调用 Right 并打印结果
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 参数: 数据库文件 用户 模块 [权限名称]
        /// </summary>
        public static int Main(string[] args)
        {
            // The file, user and module are required; the field name is optional.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <SQLite database file> <user> <module> [field]");
                return 1;
            }
            string userNo = args[1];
            string moduleID = args[2];
            // DatabaseService.NewDatabase reads these static fields each time it builds a
            // Database, so they are set before the first query.
            DatabaseService.ConnectionString = "Data Source=" + args[0];
            DatabaseService.ProviderFactory = SqliteFactory.Instance;

            Console.WriteLine("ExistModule({0}): {1}", moduleID, Right.ExistModule(moduleID));
            Console.WriteLine("IsHaveRight({0}, {1}): {2}", userNo, moduleID, Right.IsHaveRight(userNo, moduleID));
            foreach (Right.RightAction rightAction in Enum.GetValues<Right.RightAction>())
            {
                Console.WriteLine("IsHaveRight({0}, {1}, {2}): {3}", userNo, moduleID, rightAction, Right.IsHaveRight(userNo, moduleID, rightAction));
            }
            Console.WriteLine("IsHaveRight({0}, {1}, None, true): {2}", userNo, moduleID, Right.IsHaveRight(userNo, moduleID, Right.RightAction.None, true));
            foreach (Right.RightType rightType in Enum.GetValues<Right.RightType>())
            {
                Console.WriteLine("ExistsAllRight({0}, {1}): {2}", rightType, userNo, Right.ExistsAllRight(rightType, userNo));
                // The column expression is "a." plus the enum name, for example "a.Brand" for
                // Brand.
                Console.WriteLine("GetRightSQL({0}, {1}, a.{0}): \"{2}\"", rightType, userNo, Right.GetRightSQL(rightType, userNo, "a." + rightType));
            }
            if (args.Length > 3)
            {
                object value = Right.GetRightData(userNo, args[3]);
                // Null means the user has no row, and DBNull means the row's cell is NULL; the
                // tests expect both cases.
                Console.WriteLine("GetRightData({0}, {1}): {2}", userNo, args[3], value == null ? "null" : value == DBNull.Value ? "DBNull" : value);
            }
            return 0;
        }
    }
}
