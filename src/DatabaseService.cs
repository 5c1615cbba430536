using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Core
{
    /// <summary>
    /// 数据库服务, 调用程序启动时设置一次连接
    /// </summary>
    public static class DatabaseService
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// 数据提供程序工厂
        /// </summary>
        public static DbProviderFactory ProviderFactory;

        /// <summary>
        /// 以设置的连接创建新的数据库对象
        /// </summary>
        public static Database NewDatabase()
        {
            return new Database(ConnectionString, ProviderFactory);
        }
    }
}
