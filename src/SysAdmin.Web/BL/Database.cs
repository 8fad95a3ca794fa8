/*
 * Backs up SQL Server databases to timestamped .bak files, and does so only when the web server
 * and SQL Server report the same host name. BackupData checks the host through IsSameHost and
 * creates the target folder. It then backs up each comma-separated external database, followed by
 * the database of the default connection. Each backup goes through ExecuteBackup, which builds the
 * file name, calls SQL.Database.BackupData and can prune old files. A failure in the external step
 * throws before the own database is backed up.
 */
using MyDBTools;
using System;
using System.IO;
using UI.SysAdmin.Web.SQL;

namespace UI.SysAdmin.Web.BL
{
    /// <summary>
    /// 業務邏輯：資料庫備份作業
    /// </summary>
    public class Database
    {
        /// <summary>
        /// 備份資料
        /// </summary>
        /// <param name="pBackupPathName"></param>
        /// <param name="pIsRestrictFileCount"></param>
        /// <param name="pBackupCount"></param>
        /// <param name="pExternalDbNames"></param>
        public void BackupData(string pBackupPathName, bool pIsRestrictFileCount, int pBackupCount, string pExternalDbNames)
        {
            // 檢查參數
            if (string.IsNullOrEmpty(pBackupPathName)) throw new ArgumentNullException(nameof(pBackupPathName));

            // 同一個 Host 才能執行資料備份
            if (this.IsSameHost())
            {
                // 檢查目標資料夾是否存在
                string jBackupPath = Path.GetDirectoryName(pBackupPathName);
                // GetDirectoryName drops the last path segment, so a path that ends in a
                // separator, such as the page's ~/DataBak/, yields the DataBak folder itself.
                if (!Directory.Exists(jBackupPath)) Directory.CreateDirectory(jBackupPath);

                try
                {
                    // 備份外部資料庫
                    if (!string.IsNullOrEmpty(pExternalDbNames))
                    {
                        // The names are backed up one at a time in list order, and the first one
                        // that throws stops the rest.
                        var jAllExternalDbNames = pExternalDbNames.Split(new string[] { "," }, StringSplitOptions.None);
                        foreach (var jExternalDbName in jAllExternalDbNames)
                        {
                            ExecuteBackup(pBackupPathName, pIsRestrictFileCount, pBackupCount, jExternalDbName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the inner exception's message is carried into the new exception's text,
                    // under a line saying the external backup failed.
                    throw new Exception("備份外部資料庫失敗！" + Environment.NewLine + ex.Message);
                }

                try
                {
                    // 備份自身資料庫
                    System.Data.SqlClient.SqlConnection jConn = DBSQLTool.NewCn(null);
                    // The own database name is read from the connection that DBSQLTool.NewCn(null)
                    // builds, and the connection is closed at once because only its Database
                    // property is needed.
                    string jSelfDbName = jConn.Database;
                    jConn.Close();
                    ExecuteBackup(pBackupPathName, pIsRestrictFileCount, pBackupCount, jSelfDbName);
                }
                catch (Exception ex)
                {
                    throw new Exception("備份自身資料庫失敗！" + Environment.NewLine + ex.Message);
                }
            }
            else
            {
                throw new Exception("IIS 和 SQL Server 必須在同一台主機上才能夠備份！");
            }
        }

        /// <summary>
        /// 執行備份作業
        /// </summary>
        /// <param name="pBackupPathName"></param>
        /// <param name="pIsRestrictFileCount"></param>
        /// <param name="pBackupCount"></param>
        /// <param name="pDbName"></param>
        private static void ExecuteBackup(string pBackupPathName, bool pIsRestrictFileCount, int pBackupCount, string pDbName)
        {
            // 產生備份檔名稱
            string jBackupName = string.Format("{0}-{1}.bak", pDbName, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            // For database Shop the file is Shop-yyyyMMdd-HHmmss.bak under pBackupPathName. Two
            // backups of one database in the same second get the same name, and the WITH INIT in
            // the backup SQL then overwrites that file.
            string jBackupFullName = Path.Combine(pBackupPathName, jBackupName);

            // 備份資料
            SQL.Database.BackupData(pDbName, jBackupFullName);

            // 限制檔案個數
            if (pIsRestrictFileCount)
            {
                string jSearchPattern = pDbName + "*";
                // Pruning runs after every single backup and covers files whose names start with
                // the database name.
                MyLibrary.FileExt.RestrictFileCount(pBackupPathName, pBackupCount, jSearchPattern);
            }
        }

        /// <summary>
        /// 資料庫與 IIS 伺服器是否同一台主機
        /// </summary>
        /// <returns></returns>
        public bool IsSameHost()
        {
            string jHostName = System.Net.Dns.GetHostName();
            string jServerHostName = SQL.Database.SelectServerPropertyData("MachineName");

            // Both names are lowered, so the comparison ignores case.
            // SERVERPROPERTY('MachineName') gives the Windows machine name without any instance
            // name.
            return jHostName.ToLower() == jServerHostName.ToLower();
        }
    }
}
