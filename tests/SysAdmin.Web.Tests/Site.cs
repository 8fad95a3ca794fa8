/*
 * Acts like a browser on the WebForms page. One HttpClient with a cookie container keeps one
 * session, and Html holds the last page returned. Each post is rebuilt from that page's hidden
 * fields plus the control being pressed. Downloads leave Html unchanged, so a click after a
 * download still uses the last page.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace UI.SysAdmin.Web.Tests
{
    /// <summary>
    /// 以瀏覽器的方式操作執行中的 FrmTask.aspx（./run.sh test 啟動）
    /// </summary>
    public class Site
    {
        /// <summary>
        /// Each Site has its own client and cookies, so a new Site starts a new server session.
        /// </summary>
        private readonly HttpClient gClient = new HttpClient(new HandlerWithCookies()) { BaseAddress = new System.Uri("http://127.0.0.1:8080/") };

        /// <summary>
        /// The cookie container carries the session cookie between requests.
        /// </summary>
        private class HandlerWithCookies : HttpClientHandler { public HandlerWithCookies() { CookieContainer = new CookieContainer(); } }

        /// <summary>
        /// 目前頁面的 HTML
        /// </summary>
        public string Html { get; private set; }

        public Site() { Html = Open(); }

        /// <summary>
        /// 以同一個工作階段開啟頁面（如另一個分頁），傳回其 HTML
        /// </summary>
        public string Open() { return gClient.GetStringAsync("FrmTask.aspx").Result; }

        /// <summary>
        /// 以頁面的隱藏欄位回傳表單，頁面回應則更新 Html，下載則傳回檔案
        /// </summary>
        public HttpResponseMessage Post(string pName, string pValue, string pFileName = null, string pFileContent = null)
        {
            var jForm = new MultipartFormDataContent();
            // The pattern expects hidden inputs written in the order type, name, id, value, and
            // HTML-decodes each value. A hidden field named like pName is skipped, so
            // __EVENTTARGET is replaced rather than sent twice.
            foreach (Match jHidden in Regex.Matches(Html, "type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
                if (jHidden.Groups[1].Value != pName) jForm.Add(new StringContent(WebUtility.HtmlDecode(jHidden.Groups[2].Value)), jHidden.Groups[1].Value);
            jForm.Add(new StringContent(pValue), pName);
            // The file goes out under the upload control's name, fudImport, with the given file
            // name.
            if (pFileName != null) jForm.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(pFileContent)), "fudImport", pFileName);
            var jResponse = gClient.PostAsync("FrmTask.aspx", jForm).Result;
            // A Content-Disposition header marks a download. In that case Html keeps the previous
            // page.
            if (jResponse.Content.Headers.ContentDisposition == null) Html = jResponse.Content.ReadAsStringAsync().Result;
            return jResponse;
        }

        /// <summary>
        /// 匯入批次設定：每個批次為（順序, 名稱, SQL）
        /// </summary>
        public void Import(params (int Order, string Name, string Sql)[] pTasks)
        {
            var jXml = new StringBuilder("<ArrayOfTaskModel>");
            foreach (var jTask in pTasks)
                jXml.AppendFormat("<TaskModel><Order>{0}</Order><Name>{1}</Name><Description>{1}說明</Description><SqlButtonText>執行{0}</SqlButtonText><SqlContent>{2}</SqlContent></TaskModel>",
                    jTask.Order, jTask.Name, WebUtility.HtmlEncode(jTask.Sql));
            Post("btnImport", "匯入", "tasks.xml", jXml.Append("</ArrayOfTaskModel>").ToString());
        }

        /// <summary>
        /// 按下第 pRow 列（從 0 起）的控制項
        /// </summary>
        public HttpResponseMessage Click(int pRow, string pControl)
        {
            // Row 0 maps to ctl02, giving for example gvTask$ctl02$btnSqlButtonText.
            string jName = string.Format("gvTask$ctl{0:00}${1}", pRow + 2, pControl);
            // Buttons post their own name with a value. Other controls, such as the download
            // links, post back by naming themselves in __EVENTTARGET.
            return pControl.StartsWith("btn") ? Post(jName, "執行") : Post("__EVENTTARGET", jName);
        }
    }
}
