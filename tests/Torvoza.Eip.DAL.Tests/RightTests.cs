/*
 * Checks Right's queries against a SQLite file that is rebuilt and seeded once by the static
 * constructor and then shared read-only by every test. The seed gives U1 a listed brand B1, a
 * listed customer C1, an all-customers edit row and action flags for M1 and EIP_M2. U2 gets all
 * brands and a NULL Discount, U3 gets an M1 row whose flags are all NULL, and M1 is the only
 * listed module. Parallel runs are turned off because all tests share the static DatabaseService
 * settings and this one file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using Torvoza.Eip.DAL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torvoza.Eip.DAL.Tests
{
    /// <summary>
    /// 以 SQLite 数据库文件测试 Right 的各项功能
    /// </summary>
    public class RightTests
    {
        static RightTests()
        {
            // The file sits next to the test binaries; File.Delete does nothing when it is absent,
            // so the first run also works and later runs start without old rows.
            string file = Path.Combine(AppContext.BaseDirectory, "rights-test.db");
            File.Delete(file);
            DatabaseService.ConnectionString = "Data Source=" + file;
            DatabaseService.ProviderFactory = SqliteFactory.Instance;
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            // Discount is added so GetRightData has one set value and one NULL. The U1 row for
            // EIP_M2 is what the compatible check of module M2 is expected to find.
            Execute("ALTER TABLE [Right] ADD Discount decimal(9, 2) NULL;"
                + "INSERT INTO [Right] (UserNo, Discount) VALUES ('U1', 0.5), ('U2', NULL);"
                + "INSERT INTO RightBrand (UserNo, Brand) VALUES ('U1', 'B1'), ('U2', '全部');"
                + "INSERT INTO RightCust (UserNo, Customer_ID) VALUES ('U1', 'C1');"
                + "INSERT INTO RightCustEdit (UserNo, Customer_ID) VALUES ('U1', '全部');"
                + "INSERT INTO RightAdd (UserNo, ModuleID, AddNew, Modify, DeleteRec, ReadRec, Post) VALUES"
                + " ('U1', 'M1', 1, 0, 0, 0, 0), ('U1', 'EIP_M2', 1, 0, 0, 0, 0), ('U3', 'M1', NULL, NULL, NULL, NULL, NULL);"
                + "INSERT INTO UIModuleNet (ModuleID) VALUES ('M1');"
                + "CREATE TABLE Goods (Code varchar(50), Brand varchar(50));"
                + "INSERT INTO Goods (Code, Brand) VALUES ('G1', 'B1'), ('G2', 'B2');");
        }

        private static void Execute(string sql)
        {
            // Setup opens its own Sqlite connection on the same string instead of going through
            // Database.
            using (SqliteConnection connection = new SqliteConnection(DatabaseService.ConnectionString))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private static List<string> SelectGoods(string userNo, string rightSql)
        {
            Database db = DatabaseService.NewDatabase();
            // "WHERE 1 = 1" lets rightSql be appended as is, including an empty string for
            // unfiltered access. The fragment refers to alias a, which is why Goods is aliased
            // here.
            DbCommand cmd = db.GetSqlStringCommand("SELECT Code FROM Goods a WHERE 1 = 1" + rightSql + " ORDER BY Code");
            db.AddInParameter(cmd, "UserNo", DbType.AnsiString, userNo);
            List<string> codes = new List<string>();
            using (IDataReader dr = db.ExecuteReader(cmd))
            {
                while (dr.Read())
                {
                    codes.Add(dr.GetString(0));
                }
            }
            return codes;
        }

        [Fact]
        public void ExistsAllRight_IsTrueOnlyForTheAllRowOfItsOwnTable()
        {
            Assert.True(Right.ExistsAllRight(Right.RightType.Brand, "U2"));
            // U1 has only a listed brand, and its all row in the customer edit table does not
            // count for Customer.
            Assert.False(Right.ExistsAllRight(Right.RightType.Brand, "U1"));
            Assert.False(Right.ExistsAllRight(Right.RightType.Customer, "U1"));
            Assert.True(Right.ExistsAllRight(Right.RightType.CustomerEdit, "U1"));
        }

        [Fact]
        public void GetRightSQL_FiltersListedRowsAndLeavesAllRightUnfiltered()
        {
            string listed = Right.GetRightSQL(Right.RightType.Brand, "U1", "a.Brand");
            // For U1 the filter keeps only G1 (brand B1); U2's all row yields an empty filter and
            // both goods.
            Assert.Equal(new[] { "G1" }, SelectGoods("U1", listed));
            Assert.Equal("", Right.GetRightSQL(Right.RightType.Brand, "U2", "a.Brand"));
            Assert.Equal(new[] { "G1", "G2" }, SelectGoods("U2", ""));
        }

        [Fact]
        public void IsHaveRight_ReadsTheFlagsOfTheRightAddRow()
        {
            Assert.True(Right.IsHaveRight("U1", "M1"));
            Assert.True(Right.IsHaveRight("U1", "M1", Right.RightAction.AddNew));
            // U1's M1 row has AddNew 1 and Modify 0; U9 has no row, so even the form without an
            // action is false.
            Assert.False(Right.IsHaveRight("U1", "M1", Right.RightAction.Modify));
            Assert.False(Right.IsHaveRight("U9", "M1"));
        }

        [Fact]
        public void IsHaveRight_TriesTheEipModuleOnlyWhenCompatible()
        {
            // M2 has no row of its own; only when compatible is true is the EIP_M2 row tried.
            Assert.False(Right.IsHaveRight("U1", "M2"));
            Assert.False(Right.IsHaveRight("U1", "M2", Right.RightAction.AddNew, false));
            Assert.True(Right.IsHaveRight("U1", "M2", Right.RightAction.AddNew, true));
        }

        [Fact]
        public void IsHaveRight_ReadsNullFlagsAsNoRight()
        {
            // U3's row exists, but every flag is NULL, so each action, None included, reads as no
            // right.
            foreach (Right.RightAction rightAction in Enum.GetValues<Right.RightAction>())
            {
                Assert.False(Right.IsHaveRight("U3", "M1", rightAction));
            }
        }

        [Fact]
        public void GetRightData_ReturnsTheCellNullWithoutRowAndDBNullForNullCell()
        {
            // U1 gives 0.5, U9 gives null because it has no Right row, and U2 gives DBNull because
            // its cell is NULL.
            Assert.Equal(0.5, Convert.ToDouble(Right.GetRightData("U1", "Discount")));
            Assert.Null(Right.GetRightData("U9", "Discount"));
            Assert.Equal(DBNull.Value, Right.GetRightData("U2", "Discount"));
        }

        [Fact]
        public void ExistModule_IsTrueOnlyForListedModule()
        {
            Assert.True(Right.ExistModule("M1"));
            Assert.False(Right.ExistModule("M9"));
        }
    }
}
