using System;
using System.Web;

namespace UI.SysAdmin.Web.Models
{
    /// <summary>
    /// Serializable. This is the shape produced by gTask.Create, copied into TaskViewModel on
    /// import.
    /// </summary>
    [Serializable]
    public class TaskModel
    {
        /// <summary>
        /// 執行順序
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 批次名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 批次敘述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// SQL 語句顯示按鈕名稱
        /// </summary>
        public string SqlButtonText { get; set; }

        /// <summary>
        /// SQL 語句
        /// </summary>
        public string SqlContent { get; set; }
    }
}
