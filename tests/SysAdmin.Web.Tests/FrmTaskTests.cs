/*
 * End-to-end tests that drive FrmTask.aspx over HTTP through Site. They cover opening the page,
 * importing task lists as XML, running each task's SQL, downloading its message text and result
 * workbook, and checking that backups appear in the site's DataBak folder. Each test builds its
 * own Site, and so its own session. All tasks share one database, so the imported SQL drops and
 * recreates the tables it uses.
 */
using NPOI.HSSF.UserModel;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace UI.SysAdmin.Web.Tests
{
    /// <summary>
    /// FrmTask.aspx 的作業，經由執行中的網站
    /// </summary>
    public class FrmTaskTests
    {
        /// <summary>
        /// Resolved relative to the test assembly's folder. It points at the folder where the site
        /// writes its AdminDb backups.
        /// </summary>
        private static readonly string gBackupPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/SysAdmin.Web/DataBak");

        [Fact]
        public void OpenPage_ShowsEmptyForm()
        {
            var jSite = new Site();
            Assert.Contains("<title>", jSite.Html);
            Assert.Contains("id=\"fudImport\"", jSite.Html);
            Assert.Contains("id=\"btnImport\"", jSite.Html);
            Assert.Contains("id=\"btnBackup\"", jSite.Html);
            // A fresh session has imported nothing yet, so the page shows no task grid.
            Assert.DoesNotContain("<table", jSite.Html);
        }

        [Fact]
        public void Import_ListsTasksByOrder()
        {
            var jSite = new Site();
            // Tasks are imported out of order, and the page must list them by Order. The
            // description "第一說明" comes from Import, which appends "說明" to the name.
            jSite.Import((3, "第三", "SELECT 3"), (1, "第一", "SELECT 1"), (2, "第二", "SELECT 2"));
            int jFirst = jSite.Html.IndexOf("<td>1</td><td>第一</td><td>第一說明</td>");
            int jSecond = jSite.Html.IndexOf("<td>2</td><td>第二</td>");
            int jThird = jSite.Html.IndexOf("<td>3</td><td>第三</td>");
            // Comparing IndexOf positions checks the order. jFirst > 0 also proves the first row
            // was found.
            Assert.True(jFirst > 0 && jFirst < jSecond && jSecond < jThird, jSite.Html);
            Assert.Contains("value=\"執行1\"", jSite.Html);
        }

        [Fact]
        public void Import_WithoutXmlFile_Alerts()
        {
            var jSite = new Site();
            // The first post has no file at all. The second has XML content but a .txt name, so
            // the file-type check must reject it by its extension.
            jSite.Post("btnImport", "匯入");
            Assert.Contains("alert(\"找不到檔案，請先選擇檔案！\")", jSite.Html);
            jSite.Post("btnImport", "匯入", "tasks.txt", "<ArrayOfTaskModel />");
            Assert.Contains("alert(\"請選擇 XML(*.xml) 格式的檔案！\")", jSite.Html);
        }

        [Fact]
        public void RunSql_EmptyFailsAndSuccessAndErrorMessageDownload()
        {
            var jSite = new Site();
            // Grid rows 0 to 2 hold, in order, empty SQL, valid DDL, and SQL against a missing
            // table.
            jSite.Import((1, "空的", ""), (2, "建表", "DROP TABLE IF EXISTS Fruit; CREATE TABLE Fruit (Id INTEGER, Name TEXT)"), (3, "壞掉", "SELECT * FROM NoSuchTable"));

            jSite.Click(0, "btnSqlButtonText");
            Assert.Contains("alert(\"沒有東西可以執行！\")", jSite.Html);
            Assert.Contains("class=\"label label-danger\">Fail</span>", jSite.Html);
            // ltnMessage posts back through __EVENTTARGET and returns a text download, not a page.
            // The file is named order_name_ followed by eight digits, a dash and six digits.
            var jDownload = jSite.Click(0, "ltnMessage");
            Assert.Matches(@"^1_空的_\d{8}-\d{6}\.txt$", Uri.UnescapeDataString(jDownload.Content.Headers.ContentDisposition.FileName));
            // The message text starts with the order, the name and the description, then the SQL
            // label.
            Assert.StartsWith("1 空的 空的說明\r\nSQL 語法：", jDownload.Content.ReadAsStringAsync().Result);

            jSite.Click(1, "btnSqlButtonText");
            Assert.Contains("alert(\"執行成功！\")", jSite.Html);
            Assert.Contains("lblState_1\" class=\"label label-success\">Success</span>", jSite.Html);
            // A statement that returns no rows gives no result-download link.
            Assert.DoesNotContain("ltnResult_1", jSite.Html);

            jSite.Click(2, "btnSqlButtonText");
            // SQLite's own error text reaches both the page and the message download.
            Assert.Contains("no such table: NoSuchTable", jSite.Html);
            Assert.Contains("lblState_2\" class=\"label label-danger\">Fail</span>", jSite.Html);
            Assert.Contains("no such table: NoSuchTable", jSite.Click(2, "ltnMessage").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RunSql_RowsRunTheirOwnTaskWhateverTheOrder()
        {
            var jSite = new Site();
            // Imported as 20 then 10, so after sorting, row 0 is Order 10 (empty SQL, fails) and
            // row 1 is Order 20. Each click must run the task shown in that row, not the one at
            // that import position.
            jSite.Import((20, "後", "SELECT 1"), (10, "前", ""));
            jSite.Click(0, "btnSqlButtonText");
            Assert.Contains("lblState_0\" class=\"label label-danger\">Fail</span>", jSite.Html);
            jSite.Click(1, "btnSqlButtonText");
            Assert.Contains("lblState_1\" class=\"label label-success\">Success</span>", jSite.Html);
            Assert.StartsWith("10 前 ", jSite.Click(0, "ltnMessage").Content.ReadAsStringAsync().Result);

            // 另一個分頁重新開啟頁面後，原分頁的按鈕找不到批次
            jSite.Open();
            jSite.Click(1, "btnSqlButtonText");
            Assert.Contains("alert(\"沒有東西可以執行！\")", jSite.Html);
        }

        [Fact]
        public void DownloadResult_GivesWorkbookWithSelectedRows()
        {
            var jSite = new Site();
            // A non-ASCII value is inserted to check that text survives the round trip into the
            // workbook.
            jSite.Import((1, "寫入", "DROP TABLE IF EXISTS Item; CREATE TABLE Item (Id INTEGER, Name TEXT); INSERT INTO Item VALUES (1, '蘋果'), (2, 'Pear')"), (2, "查詢", "SELECT Id, Name FROM Item ORDER BY Id"));
            jSite.Click(0, "btnSqlButtonText");
            jSite.Click(1, "btnSqlButtonText");
            var jDownload = jSite.Click(1, "ltnResult");

            Assert.Matches(@"^2_查詢_Result_\d{8}-\d{6}\.xls$", Uri.UnescapeDataString(jDownload.Content.Headers.ContentDisposition.FileName));
            // Row 0 holds the column names. Id comes back as a number, so its cell is numeric (1),
            // while Name cells hold text.
            var jSheet = new HSSFWorkbook(jDownload.Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            Assert.Equal("Name", jSheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal(1, jSheet.GetRow(1).GetCell(0).NumericCellValue);
            Assert.Equal("蘋果", jSheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("Pear", jSheet.GetRow(2).GetCell(1).StringCellValue);
        }

        [Fact]
        public void ImportAndBackupButton_WriteAdminDbBackups()
        {
            var jSite = new Site();
            // The newest backup must be no older than one second before the action.
            DateTime jStart = DateTime.Now.AddSeconds(-1);
            // The import by itself is expected to write an AdminDb backup.
            jSite.Import((1, "建表", "CREATE TABLE IF NOT EXISTS BackupMark (Id INTEGER)"));
            AssertNewBackup(jStart);

            jSite.Click(0, "btnSqlButtonText");
            // Worked timing: the import's backup is at T, and after the 1.1-second sleep jStart is
            // about T+0.1 s. The import's file therefore fails the check unless the Backup button
            // writes a new one.
            System.Threading.Thread.Sleep(1100);
            jStart = DateTime.Now.AddSeconds(-1);
            jSite.Post("btnBackup", "備份");
            // The backup is an SQLite file, whose schema SQL is stored as plain text, so the table
            // created by task 1 shows up in it.
            Assert.Contains("CREATE TABLE BackupMark", AssertNewBackup(jStart));
        }

        private static string AssertNewBackup(DateTime pStart)
        {
            var jFiles = new DirectoryInfo(gBackupPath).GetFiles("AdminDb-*.bak");
            // The folder is expected to keep between one and five AdminDb backups.
            Assert.InRange(jFiles.Length, 1, 5);
            var jNewest = jFiles.OrderByDescending(x => x.LastWriteTime).First();
            Assert.True(jNewest.LastWriteTime >= pStart, jNewest.Name);
            // The file is decoded as ASCII only to search its header and schema text.
            string jContent = Encoding.ASCII.GetString(File.ReadAllBytes(jNewest.FullName));
            Assert.StartsWith("SQLite format 3", jContent);
            return jContent;
        }
    }
}
