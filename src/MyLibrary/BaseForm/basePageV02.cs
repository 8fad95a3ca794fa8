using NLog;
using System.Web.UI.WebControls;

namespace MyLibrary.BaseForm
{
    /// <summary>
    /// 頁面基底類別
    /// </summary>
    public class basePageV02 : System.Web.UI.Page
    {
        /// <summary>
        /// 記錄器
        /// </summary>
        protected Logger gLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 共用標籤
        /// </summary>
        protected Label gLabel;
    }
}
