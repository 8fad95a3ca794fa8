using MyLibrary;
using System.Data.SqlClient;

namespace MyDBTools
{
    /// <summary>
    /// SQL Server 資料庫工具
    /// </summary>
    public static class DBSQLTool
    {
        /// <summary>
        /// 開啟資料庫連線
        /// </summary>
        /// <param name="pConnectionString">連線字串，null 則取 Web.config 的 AdminDb</param>
        /// <returns>已開啟的連線</returns>
        public static SqlConnection NewCn(string pConnectionString)
        {
            // Only null falls back to AdminDb; an empty string is used as given.
            var jCn = new SqlConnection(pConnectionString ?? ConfigExt.GetConnectionString(EnumExt.ConfigEnum.AdminDb));
            jCn.Open();
            return jCn;
        }

        /// <summary>
        /// 執行 SQL 命令
        /// </summary>
        /// <param name="pCmd">SQL 命令</param>
        /// <returns>影響筆數</returns>
        public static int GetDBExec(ref SqlCommand pCmd)
        {
            // Each call opens its own connection and closes it when done, replacing any connection
            // already set on pCmd.
            using (pCmd.Connection = NewCn(null))
            {
                return pCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 執行 SQL 命令並取得第一個值
        /// </summary>
        /// <param name="pCmd">SQL 命令</param>
        /// <returns>第一列第一欄的值</returns>
        public static object GetDBVal(ref SqlCommand pCmd)
        {
            using (pCmd.Connection = NewCn(null))
            {
                // This gives null when there are no rows and DBNull when the first value is SQL
                // NULL.
                return pCmd.ExecuteScalar();
            }
        }
    }
}
