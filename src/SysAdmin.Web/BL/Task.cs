/*
 * Turns an XML task list into TaskModel items sorted by Order and then by Name. It also runs SQL
 * text against the admin connection string, either filling a DataSet or executing a command
 * through DBSQLTool.
 */
using MyDBTools;
using MyLibrary.Plugin;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UI.SysAdmin.Web.Models;

namespace UI.SysAdmin.Web.BL
{
    public class Task
    {
        /// <summary>
        /// 反序列化字串順便排序
        /// </summary>
        /// <param name="pString"></param>
        /// <returns></returns>
        public IEnumerable<TaskModel> Create(string pString)
        {
            // Sorting by Name as the second key gives tasks with the same Order a fixed display
            // order.
            return YAXLibExt.GetDeserializeData<List<TaskModel>>(pString).OrderBy(x => x.Order).ThenBy(x => x.Name);
        }

        /// <summary>
        /// 讀取檔案順便排序
        /// </summary>
        /// <param name="pStream"></param>
        /// <returns></returns>
        public IEnumerable<TaskModel> Create(Stream pStream)
        {
            var jString = string.Empty;
            // The text is decoded with Encoding.Default, which is the system ANSI code page under
            // .NET Framework. Disposing the reader also closes the passed stream.
            using (StreamReader reader = new StreamReader(pStream, Encoding.Default))
            {
                jString = reader.ReadToEnd();
            }
            return this.Create(jString);
        }

        public DataSet ExecuteSqlGetData(string pSql)
        {
            var jConnectionString = MyLibrary.ConfigExt.GetConnectionString(MyLibrary.EnumExt.ConfigEnum.AdminDb);
            var jSqlAdapter = new System.Data.SqlClient.SqlDataAdapter(pSql, jConnectionString);

            var jDataSet = new DataSet();
            // Fill opens and closes the connection itself. Each result set of the SQL becomes one
            // table, and a statement that returns no rows set leaves the DataSet with no tables.
            jSqlAdapter.Fill(jDataSet);
            return jDataSet;
        }

        public int ExecuteSql(string pSql)
        {
            var jCmd = new System.Data.SqlClient.SqlCommand();
            jCmd.CommandText = pSql;
            return DBSQLTool.GetDBExec(ref jCmd);
        }
    }
}
