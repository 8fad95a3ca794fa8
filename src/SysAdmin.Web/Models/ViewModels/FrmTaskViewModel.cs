/*
 * Holds the page settings that FrmTask keeps in ViewState. By default it backs up after each
 * import, keeps a count of 5, and names no external databases.
 */
using System;

namespace UI.SysAdmin.Web.Models.ViewModels
{
    [Serializable]
    public class FrmTaskViewModel
    {
        public FrmTaskViewModel()
        {
            this.IsBackupAfterImport = true;
            this.BackupCount = 5;
        }

        /// <summary>
        /// 匯入之後是否要備份
        /// </summary>
        public bool IsBackupAfterImport { get; set; }

        /// <summary>
        /// 備份個數
        /// </summary>
        public int BackupCount { get; set; }

        /// <summary>
        /// 外部資料庫名稱
        /// </summary>
        public string ExternalDbNames { get; set; }
    }
}
