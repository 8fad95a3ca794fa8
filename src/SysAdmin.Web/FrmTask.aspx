<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FrmTask.aspx.cs" Inherits="UI.SysAdmin.Web.FrmTask" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>批次作業</title>
    <asp:Literal ID="ltrHead" runat="server" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:FileUpload ID="fudImport" runat="server" />
        <asp:Button ID="btnImport" runat="server" Text="匯入" OnClick="btnImport_Click" />
        <asp:Button ID="btnBackup" runat="server" Text="備份" OnClick="btnBackup_Click" />
        <asp:GridView ID="gvTask" runat="server" AutoGenerateColumns="false" OnRowDataBound="gvTask_RowDataBound">
            <Columns>
                <asp:BoundField DataField="Order" HeaderText="順序" />
                <asp:BoundField DataField="Name" HeaderText="名稱" />
                <asp:BoundField DataField="Description" HeaderText="敘述" />
                <asp:TemplateField HeaderText="SQL">
                    <ItemTemplate>
                        <asp:Button ID="btnSqlButtonText" runat="server" Text='<%# Eval("SqlButtonText") %>' OnClick="btnSqlButtonText_Click" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="狀態">
                    <ItemTemplate>
                        <asp:Label ID="lblState" runat="server" Text='<%# Eval("State") %>' />
                        <asp:LinkButton ID="ltnMessage" runat="server" Text="錯誤訊息" OnClick="ltnMessage_Click" />
                        <asp:LinkButton ID="ltnResult" runat="server" Text="執行結果" OnClick="ltnResult_Click" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:GridView ID="gvResult" runat="server" />
    </form>
</body>
</html>
