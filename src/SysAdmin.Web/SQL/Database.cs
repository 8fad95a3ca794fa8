/*
 * Builds and runs SQL Server statements for a database backup and for a server-property lookup,
 * through DBSQLTool.
 */
using MyDBTools;
using MyLibrary;
using System;
using System.Data.SqlClient;

namespace UI.SysAdmin.Web.SQL
{
    /// <summary>
    /// SQL 資料庫備份
    /// </summary>
    internal class Database
    {
        /// <summary>
        /// With [ThreadStatic], concurrent requests on different threads each get their own gSql
        /// and gCmd.
        /// </summary>
        [ThreadStatic] private static string gSql;
        [ThreadStatic] private static SqlCommand gCmd;

        #region BackupData

        private static string BackupSQL(string pDbName)
        {
            // BACKUP cannot take the database name as a parameter, so the name is trimmed and
            // quoted here, with each "]" doubled; for example, a]b becomes [a]]b]. The file path,
            // by contrast, is passed as a parameter.
            gSql = @"
BACKUP DATABASE [" + pDbName.Trim().Replace("]", "]]") + @"]
    TO DISK = @backupFileFullName
    WITH INIT   -- 覆寫備份檔，不累計
--  WITH FORMAT, COMPRESSION;   -- SQL2000不支援
";
            return gSql;
        }

        /// <summary>
        /// 備份資料庫資訊
        /// </summary>
        /// <param name="pDbName"></param>
        /// <param name="backupFileFullName"></param>
        internal static void BackupData(string pDbName, string backupFileFullName)
        {
            // 如果沒有給資料庫名稱，就預設取 Web.Config 裡字串連線的資料庫
            if (string.IsNullOrEmpty(pDbName))
            {
                // An empty name falls back to the database of the default connection.
                SqlConnection jConn = DBSQLTool.NewCn(null);
                pDbName = jConn.Database;
                jConn.Close();
            }
            
            gCmd = new SqlCommand();
            gCmd.CommandText = BackupSQL(pDbName);

            DataBaseExt.SetParameter(gCmd, "backupFileFullName", backupFileFullName);
            DBSQLTool.GetDBExec(ref gCmd);
        }
        internal static void BackupData(string backupFileFullName)
        {
            BackupData(null, backupFileFullName);
        }

        #endregion

        #region SelectServerPropertySQL

        private static string SelectServerPropertySQL()
        {
            gSql = @"
SELECT SERVERPROPERTY(@propertyName)
";
            return gSql;
        }

        internal static string SelectServerPropertyData(string pPropertyName)
        {
            gCmd = new SqlCommand();
            gCmd.CommandText = SelectServerPropertySQL();
            DataBaseExt.SetParameter(gCmd, "propertyName", pPropertyName);
            // SERVERPROPERTY returns sql_variant, and the as-cast gives null for any value that is
            // not a string.
            return DBSQLTool.GetDBVal(ref gCmd) as string;
        }

        #endregion
    }
}
