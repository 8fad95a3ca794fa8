/*
 * Turns a DataSet into a binary .xls workbook with NPOI, one sheet per table, then passes the
 * bytes to FileExt.OutputFile, which sends them to the browser as an attachment. Each row of a
 * table becomes one sheet row, after an optional header row of column names.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.IO;

namespace MyLibrary
{
    /// <summary>
    /// EXCEL 擴充
    /// </summary>
    public static class ExcelExt
    {
        /// <summary>
        /// 將資料集下載成 EXCEL(*.xls)，每個資料表一個工作表
        /// </summary>
        /// <param name="pDataSet">資料集</param>
        /// <param name="pFileName">檔名</param>
        /// <param name="pIsShowColumnName">第一列是否顯示欄位名稱</param>
        /// <param name="pIsEndResponse">是否結束回應</param>
        public static void Download(DataSet pDataSet, string pFileName, bool pIsShowColumnName, bool pIsEndResponse)
        {
            var jWorkbook = new HSSFWorkbook();
            foreach (DataTable jTable in pDataSet.Tables)
            {
                ISheet jSheet = jWorkbook.CreateSheet(jTable.TableName);
                // One counter is shared by the header and the data rows, so data starts at row 1
                // when the header is shown and at row 0 when it is not.
                int jRowIndex = 0;
                if (pIsShowColumnName)
                {
                    // Header cells and value cells are both placed by the column's Ordinal, so
                    // each name sits above its values.
                    IRow jHeader = jSheet.CreateRow(jRowIndex++);
                    foreach (DataColumn jColumn in jTable.Columns)
                        jHeader.CreateCell(jColumn.Ordinal).SetCellValue(jColumn.ColumnName);
                }
                foreach (DataRow jDataRow in jTable.Rows)
                {
                    IRow jRow = jSheet.CreateRow(jRowIndex++);
                    foreach (DataColumn jColumn in jTable.Columns)
                    {
                        object jValue = jDataRow[jColumn];
                        ICell jCell = jRow.CreateCell(jColumn.Ordinal);
                        if (jValue != DBNull.Value && (jColumn.DataType.IsPrimitive || jColumn.DataType == typeof(decimal))) jCell.SetCellValue(Convert.ToDouble(jValue));
                        else jCell.SetCellValue(Convert.ToString(jValue));
                    }
                }
            }

            // The whole workbook is built in memory and sent in one piece.
            var jStream = new MemoryStream();
            jWorkbook.Write(jStream);
            FileExt.OutputFile(pFileName, jStream.ToArray(), "application/vnd.ms-excel", pIsEndResponse);
        }
    }
}
