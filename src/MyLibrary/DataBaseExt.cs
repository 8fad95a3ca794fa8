using System;
using System.Data.SqlClient;

namespace MyLibrary
{
    /// <summary>
    /// 資料庫擴充
    /// </summary>
    public static class DataBaseExt
    {
        /// <summary>
        /// 加入 SQL 參數
        /// </summary>
        /// <param name="pCmd">SQL 命令</param>
        /// <param name="pName">參數名稱（不含 @）</param>
        /// <param name="pValue">參數值</param>
        public static void SetParameter(SqlCommand pCmd, string pName, object pValue)
        {
            // Null is sent as DBNull, because a parameter whose value is null is not sent to SQL
            // Server at all.
            pCmd.Parameters.AddWithValue("@" + pName, pValue ?? DBNull.Value);
        }
    }
}
