/*
 * Lets an administrator upload an XML list of SQL tasks, shows them in a grid, runs a row's SQL on
 * demand, and exports that row's error text or its result. The task list lives in Session across
 * postbacks, while the page settings travel in ViewState. Click handlers change the list, and the
 * grid is rebound in PreRender, which runs after the handlers, so each response shows the current
 * states. An import can be followed by a database backup, depending on the settings.
 */
using MyLibrary;
using MyLibrary.BaseForm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using UI.SysAdmin.Web.BL;
using UI.SysAdmin.Web.Models;
using UI.SysAdmin.Web.Models.ViewModels;

namespace UI.SysAdmin.Web
{
    public partial class FrmTask : basePageV02
    {
        /// <summary>
        /// A single BL.Task instance holds no state, so all handlers on this page share it.
        /// </summary>
        private BL.Task gTask = new BL.Task();

        /// <summary>
        /// Session：批次設定
        /// </summary>
        private List<TaskViewModel> Tasks
        {
            // The list is kept under the Session key "jTasks". It is null on a first visit, and it
            // is also null if the stored value is not a List<TaskViewModel>.
            get { return Session["jTasks"] != null ? Session["jTasks"] as List<TaskViewModel> : null; }
            set { Session["jTasks"] = value; }
        }

        /// <summary>
        /// 頁面 ViewPage
        /// </summary>
        public FrmTaskViewModel PageSettings
        {
            // Storing an object in ViewState requires it to be serializable, which is why
            // FrmTaskViewModel is marked [Serializable].
            get { return this.ViewState["PageSettings"] != null ? this.ViewState["PageSettings"] as FrmTaskViewModel : null; }
            set { this.ViewState["PageSettings"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            gLogger.Info("進入單元：{0}！", Page.Header.Title);

            // 讀取頁面設定
            if (this.PageSettings == null)
                this.PageSettings = WebPage.GetPageSettingsByModel<FrmTaskViewModel>(this.GetType().BaseType.Name);

            // 第一次進入頁面
            if (!Page.IsPostBack)
            {
                // Clearing the list on a fresh GET keeps an earlier visit's tasks out of the grid.
                Tasks = null;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            ReLoad();
        }

        /// <summary>
        /// 資料重新讀取
        /// </summary>
        private void ReLoad()
        {
            // 指定資料來源
            gvTask.DataSource = Tasks;
            // A null Tasks binds as an empty grid.
            gvTask.DataBind();
        }

        /// <summary>
        /// 取得輸入條件
        /// </summary>
        public void GetData(out List<TaskModel> pTasks)
        {
            // 檢查檔案
            if (!fudImport.HasFile) throw new Exception("找不到檔案，請先選擇檔案！");
            if (fudImport.HasFile)
            {
                // The check is a case-sensitive substring test, so "a.xml.txt" passes and "A.XML"
                // is rejected.
                if (!fudImport.FileName.Contains(".xml")) throw new Exception("請選擇 XML(*.xml) 格式的檔案！");
            }

            // Create reads the upload with the system code page, closes the stream, and returns
            // the tasks sorted by Order and then Name.
            pTasks = gTask.Create(fudImport.FileContent).ToList();
        }

        /// <summary>
        /// 顯示該行狀態色彩
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void gvTask_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Only data rows carry a TaskViewModel, so header and footer rows are skipped.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // 設定狀態色彩
                TaskViewModel jRow = e.Row.DataItem as TaskViewModel;
                gLabel = e.Row.FindControl("lblState") as Label;
                if (gLabel != null)
                {
                    // None and any unlisted value share the grey style.
                    switch (jRow.State)
                    {
                        case TaskStateEnum.Success:
                            gLabel.CssClass = "label label-success";
                            break;
                        case TaskStateEnum.Fail:
                            gLabel.CssClass = "label label-danger";
                            break;
                        case TaskStateEnum.None:
                        default:
                            gLabel.CssClass = "label label-default";
                            break;
                    }
                }

                // 不同狀態，有不同的顯示
                LinkButton jLinkButton = e.Row.FindControl("ltnMessage") as LinkButton;
                if (jLinkButton != null)
                {
                    // A message exists only after a failed SQL run, so the link appears only for
                    // rows that have failed.
                    if (!string.IsNullOrEmpty(jRow.Message))
                    {
                        jLinkButton.Visible = true;
                    }
                    else
                    {
                        jLinkButton.Visible = false;
                    }
                }

                jLinkButton = e.Row.FindControl("ltnResult") as LinkButton;
                if (jLinkButton != null)
                {
                    // Results that hold no tables, such as those of a plain UPDATE, keep the
                    // result link hidden.
                    if (jRow.Result != null && jRow.Result.Tables.Count > 0)
                    {
                        jLinkButton.Visible = true;
                    }
                    else
                    {
                        jLinkButton.Visible = false;
                    }
                }
            }
        }

        #region Events

        /// <summary>
        /// 匯入設定檔
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnImport_Click(object sender, EventArgs e)
        {
            var jMethodName = (sender as Button).Text;
            gLogger.Info("執行動作：{0}！", jMethodName);

            try
            {
                List<TaskModel> jTasks;
                // GetData throws when no file is chosen or the name lacks .xml. The catch below
                // turns that into an alert, and Tasks is left unchanged.
                this.GetData(out jTasks);

                var jTaskViewModels = new List<TaskViewModel>();
                if (jTasks != null && jTasks.Count > 0)
                {
                    foreach (var jTask in jTasks)
                    {
                        // Each new view model starts with State None, the enum's default, and with
                        // no Message or Result.
                        TaskViewModel jItem = new TaskViewModel();
                        ObjectExt.SetValue(jItem, jTask);
                        jTaskViewModels.Add(jItem);
                    }
                }
                // The list is stored before the backup, so the grid still shows the imported tasks
                // if the backup then throws.
                this.Tasks = jTaskViewModels;

                // 設定是否要備份
                if (this.PageSettings.IsBackupAfterImport)
                {
                    Database jDatabase = new Database();
                    // Passing true limits the stored files to PageSettings.BackupCount for each
                    // database.
                    jDatabase.BackupData(Server.MapPath("~/DataBak/"), true, this.PageSettings.BackupCount, this.PageSettings.ExternalDbNames);
                }
            }
            catch (Exception ex)
            {
                gLogger.FatalException(jMethodName + "，發生錯誤...", ex);

                var jErrMsg = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    // Messages are stacked from the outside in, so the innermost appears first.
                    // For an outer "A" that wraps "B", the result is "B", a newline, then "A".
                    jErrMsg = ex.Message + Environment.NewLine + jErrMsg;
                }
                JavaScriptExt.Alert(jErrMsg);
            }
        }

        /// <summary>
        /// 依照 SQL 語句執行資料庫查詢
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSqlButtonText_Click(object sender, EventArgs e)
        {
            var jMethodName = (sender as Button).Text;
            gLogger.Info("執行動作：{0}！", jMethodName);
            // The clicked button's NamingContainer is its GridViewRow. Because the grid is bound
            // straight from Tasks in list order, RowIndex is also the list index.
            var jGridViewRow = (sender as Button).NamingContainer as GridViewRow;
            // The result is null when the session list is gone or the index is out of range.
            var jTask = Tasks?.ElementAtOrDefault(jGridViewRow.RowIndex);
            try
            {
                if (jTask != null && !string.IsNullOrEmpty(jTask.SqlContent))
                {
                    // jTask is an element of the session list, so the Result and State set here
                    // are what PreRender shows.
                    jTask.Result = gTask.ExecuteSqlGetData(jTask.SqlContent);
                    jTask.State = TaskStateEnum.Success;
                    JavaScriptExt.Alert("執行成功！");
                }
                else
                {
                    if (jTask != null) jTask.State = TaskStateEnum.Fail;
                    // Throwing here sends the empty-SQL case through the same catch, which stores
                    // the message on the row.
                    throw new Exception("沒有東西可以執行！");
                }
            }
            catch (Exception ex)
            {
                // Any failure marks the row Fail and saves the stacked message, and that makes the
                // message link visible on the next bind.
                if (jTask != null) jTask.State = TaskStateEnum.Fail;
                gLogger.FatalException(jMethodName + "，發生錯誤...", ex);

                var jErrMsg = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    jErrMsg = ex.Message + Environment.NewLine + jErrMsg;
                }
                if (jTask != null) jTask.Message = jErrMsg;
                JavaScriptExt.Alert(jErrMsg);
            }
        }

        /// <summary>
        /// 顯示錯誤訊息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ltnMessage_Click(object sender, EventArgs e)
        {
            var jMethodName = (sender as LinkButton).Text;
            gLogger.Info("執行動作：{0}！", jMethodName);
            var jGridViewRow = (sender as LinkButton).NamingContainer as GridViewRow;
            var jTask = Tasks?.ElementAtOrDefault(jGridViewRow.RowIndex);
            try
            {
                // 檔名
                string jFileName = string.Format("{0}_{1}_{2}.txt"
                    , jTask.Order
                    , jTask.Name
                    , DateTime.Now.ToString("yyyyMMdd-HHmmss"));
                // The text starts with a header line of Order, Name and Description, followed by
                // the SQL and then the error message, each under its own label.
                string jTable = string.Format("{0} {1} {2}\r\nSQL 語法：\r\n{3}\r\n\r\n錯誤訊息：\r\n{4}"
                    , jTask.Order
                    , jTask.Name
                    , jTask.Description
                    , jTask.SqlContent
                    , jTask.Message);

                // 匯出文字檔
                MyLibrary.FileExt.OutputFile(jFileName, jTable);
            }
            catch (Exception ex)
            {
                gLogger.FatalException(jMethodName + "，發生錯誤...", ex);

                var jErrMsg = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    jErrMsg = ex.Message + Environment.NewLine + jErrMsg;
                }
                JavaScriptExt.Alert(jErrMsg);
            }
        }

        /// <summary>
        /// 顯示 EXCEL
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ltnResult_Click(object sender, EventArgs e)
        {
            var jMethodName = (sender as LinkButton).Text;
            gLogger.Info("執行動作：{0}！", jMethodName);
            var jGridViewRow = (sender as LinkButton).NamingContainer as GridViewRow;
            var jTask = Tasks?.ElementAtOrDefault(jGridViewRow.RowIndex);

            try
            {
                // 檔名
                string jFileName = string.Format("{0}_{1}_Result_{2}.xls"
                    , jTask.Order
                    , jTask.Name
                    , DateTime.Now.ToString("yyyyMMdd-HHmmss"));

                // 匯出 EXCEL
                DataSet jDataSet = jTask.Result;
                // A null jTask, for example after the session is lost, throws here and ends up as
                // an alert.
                MyLibrary.ExcelExt.Download(jDataSet, jFileName, true, true);
            }
            catch (Exception ex)
            {
                gLogger.FatalException(jMethodName + "，發生錯誤...", ex);

                var jErrMsg = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    jErrMsg = ex.Message + Environment.NewLine + jErrMsg;
                }
                JavaScriptExt.Alert(jErrMsg);
            }
        }

        protected void btnBackup_Click(object sender, EventArgs e)
        {
            Database jDatabase = new Database();
            // Passing an empty string for the external names skips the external loop, so only the
            // connection's own database is backed up.
            jDatabase.BackupData(Server.MapPath("~/DataBak/"), true, this.PageSettings.BackupCount, "");
        }

        #endregion
    }
}
