// Stand-in for Enterprise Library's data block, which NuGet does not serve here. It holds only the
// members that Torvoza.Eip.DAL calls and does the work through plain ADO.NET: a DbProviderFactory
// and a connection string.
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// 数据库访问(Enterprise Library 数据块的替代品)
    /// </summary>
    public class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory dbProviderFactory;

        /// <summary>
        /// 以连接字符串和数据提供程序工厂创建数据库
        /// </summary>
        public Database(string connectionString, DbProviderFactory dbProviderFactory)
        {
            this.connectionString = connectionString;
            this.dbProviderFactory = dbProviderFactory;
        }

        /// <summary>
        /// 创建SQL文本命令
        /// </summary>
        public DbCommand GetSqlStringCommand(string query)
        {
            DbCommand command = dbProviderFactory.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = query;
            return command;
        }

        /// <summary>
        /// 为命令添加输入参数
        /// </summary>
        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// 执行命令并返回第一行第一列, 没有行时返回null
        /// </summary>
        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = OpenConnection())
            {
                command.Connection = connection;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行命令并返回读取器, 释放读取器时关闭连接
        /// </summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            command.Connection = OpenConnection();
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        private DbConnection OpenConnection()
        {
            DbConnection connection = dbProviderFactory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }
    }
}
