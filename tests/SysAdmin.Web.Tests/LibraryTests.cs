/*
 * Tests that call library and BL code directly: pruning files in a throwaway temp folder, counting
 * the rows that SQL execution affects, and backing up AdminDb plus extra named databases.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace UI.SysAdmin.Web.Tests
{
    /// <summary>
    /// 直接呼叫的業務邏輯與工具（資料庫經由 ./run.sh test 啟動的 SQL Server 替身）
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void RestrictFileCount_KeepsNewestFiles()
        {
            // A folder with a new GUID name keeps each run apart from earlier ones.
            var jFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            for (int i = 1; i <= 4; i++)
            {
                string jFile = Path.Combine(jFolder.FullName, "Db-" + i + ".bak");
                File.WriteAllText(jFile, "");
                // Db-i is dated i days ahead, so Db-4 is the newest. With a count of 2, Db-1 and
                // Db-2 are deleted. Other.bak does not match "Db*" and stays.
                File.SetLastWriteTime(jFile, DateTime.Now.AddDays(i));
            }
            File.WriteAllText(Path.Combine(jFolder.FullName, "Other.bak"), "");

            MyLibrary.FileExt.RestrictFileCount(jFolder.FullName, 2, "Db*");

            Assert.Equal(new[] { "Db-3.bak", "Db-4.bak", "Other.bak" }, jFolder.GetFiles().Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void ExecuteSql_ReturnsRowsAffected()
        {
            var jTask = new BL.Task();
            jTask.ExecuteSql("DROP TABLE IF EXISTS Counter; CREATE TABLE Counter (Id INTEGER); INSERT INTO Counter VALUES (1), (2), (3)");
            // Only Ids 2 and 3 satisfy Id > 1, so two rows are affected.
            Assert.Equal(2, jTask.ExecuteSql("UPDATE Counter SET Id = Id + 10 WHERE Id > 1"));
        }

        [Fact]
        public void BackupData_BacksUpExternalDatabasesAndNeedsPath()
        {
            string jFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            new BL.Database().BackupData(jFolder, true, 1, "Ext1,Ext2");
            // The comma list "Ext1,Ext2" gives one .bak file per database, plus AdminDb. Each file
            // name starts with the database name before its first '-'.
            Assert.Equal(new[] { "AdminDb", "Ext1", "Ext2" }, Directory.GetFiles(jFolder, "*.bak").Select(x => Path.GetFileName(x).Split('-')[0]).OrderBy(x => x));

            // An empty backup path must throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new BL.Database().BackupData("", true, 1, null));

            // 同時多個要求檢查主機，各自的命令不互相干擾
            System.Threading.Tasks.Parallel.For(0, 40, i => Assert.True(new BL.Database().IsSameHost()));
        }
    }
}
