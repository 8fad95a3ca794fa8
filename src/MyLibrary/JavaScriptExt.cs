/*
 * Queues a browser alert on the page that is handling the current request.
 */
using System.Web;
using System.Web.UI;

namespace MyLibrary
{
    /// <summary>
    /// JavaScript 擴充
    /// </summary>
    public static class JavaScriptExt
    {
        /// <summary>
        /// 在目前頁面顯示訊息視窗
        /// </summary>
        /// <param name="pMessage">訊息</param>
        public static void Alert(string pMessage)
        {
            Page jPage = HttpContext.Current.Handler as Page;
            // Passing true wraps the encoded message in double quotes, which gives the
            // alert("...") form the tests search for.
            string jScript = "alert(" + HttpUtility.JavaScriptStringEncode(pMessage, true) + ");";
            // The script text is also the key, so the same message registered twice in one request
            // appears once.
            jPage.ClientScript.RegisterStartupScript(typeof(JavaScriptExt), jScript, jScript, true);
        }
    }
}
