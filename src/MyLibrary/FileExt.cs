/*
 * File helpers: one trims a folder down to its newest matching files, and the others send bytes or
 * text to the current HTTP response as a download. The text overload encodes as UTF-8 and always
 * ends the response. The byte overload is also called by ExcelExt.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace MyLibrary
{
    /// <summary>
    /// 檔案擴充
    /// </summary>
    public static class FileExt
    {
        /// <summary>
        /// 限制資料夾內的檔案個數，只保留最新的幾個
        /// </summary>
        /// <param name="pPath">資料夾</param>
        /// <param name="pCount">保留個數</param>
        /// <param name="pSearchPattern">檔名條件</param>
        public static void RestrictFileCount(string pPath, int pCount, string pSearchPattern)
        {
            // Files are sorted newest first by LastWriteTime, with ties broken by descending name,
            // and Skip leaves everything past pCount to delete. With four matches and pCount 2,
            // the two oldest go. A pCount of 0 or less deletes every match.
            var jOldFiles = new DirectoryInfo(pPath).GetFiles(pSearchPattern)
                .OrderByDescending(x => x.LastWriteTime).ThenByDescending(x => x.Name).Skip(pCount);
            foreach (var jFile in jOldFiles) jFile.Delete();
        }

        /// <summary>
        /// 匯出文字檔
        /// </summary>
        /// <param name="pFileName">檔名</param>
        /// <param name="pContent">內容</param>
        public static void OutputFile(string pFileName, string pContent)
        {
            OutputFile(pFileName, Encoding.UTF8.GetBytes(pContent), "text/plain; charset=utf-8", true);
        }

        /// <summary>
        /// 將資料以下載檔案送到瀏覽器
        /// </summary>
        /// <param name="pFileName">檔名</param>
        /// <param name="pData">資料</param>
        /// <param name="pContentType">檔案類型</param>
        /// <param name="pIsEndResponse">是否結束回應</param>
        internal static void OutputFile(string pFileName, byte[] pData, string pContentType, bool pIsEndResponse)
        {
            HttpResponse jResponse = HttpContext.Current.Response;
            // Clear drops any page output already buffered, so the file is not mixed with HTML.
            jResponse.Clear();
            jResponse.ContentType = pContentType;
            // UrlPathEncode percent-encodes non-ASCII names such as Chinese ones. The tests decode
            // the header with Uri.UnescapeDataString.
            jResponse.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlPathEncode(pFileName));
            jResponse.BinaryWrite(pData);
            if (pIsEndResponse)
            {
                // 不用 Response.End()：它中止執行緒，在 Mono 上會讓之後的要求偶爾出現 ThreadStateException
                jResponse.Flush();
                // After the flush, SuppressContent stops the page's later rendering from being
                // sent. CompleteRequest skips the remaining pipeline events. With pIsEndResponse
                // false, the page keeps running and its output follows the file.
                jResponse.SuppressContent = true;
                HttpContext.Current.ApplicationInstance.CompleteRequest();
            }
        }
    }
}
