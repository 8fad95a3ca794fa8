using System;
using System.Data;
using System.Web;

namespace UI.SysAdmin.Web.Models.ViewModels
{
    /// <summary>
    /// Serializable because lists of this type are kept in Session. Order through SqlContent match
    /// TaskModel by name. State, Message and Result are filled only by the page's handlers, and
    /// State starts as None, the enum's zero value.
    /// </summary>
    [Serializable]
    public class TaskViewModel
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

        /// <summary>
        /// 批次結果
        /// </summary>
        public TaskStateEnum State { get; set; }

        /// <summary>
        /// 訊息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 執行結果
        /// </summary>
        public DataSet Result { get; set; }
    }

    /// <summary>
    /// 批次判斷狀態
    /// </summary>
    public enum TaskStateEnum
    {
        /// <summary>
        /// 尚未執行
        /// </summary>
        None,

        /// <summary>
        /// 執行成功
        /// </summary>
        Success,

        /// <summary>
        /// 執行失敗
        /// </summary>
        Fail
    }
}
