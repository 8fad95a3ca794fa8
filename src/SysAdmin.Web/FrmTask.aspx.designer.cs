namespace UI.SysAdmin.Web
{
    public partial class FrmTask
    {
        protected global::System.Web.UI.WebControls.Literal ltrHead;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.FileUpload fudImport;

        protected global::System.Web.UI.WebControls.Button btnImport;

        protected global::System.Web.UI.WebControls.GridView gvTask;

        protected global::System.Web.UI.WebControls.GridView gvResult;
    }
}
