/*
 * Builds a page's settings object from the defaults set by new T(). Each writable property can be
 * overridden by an appSettings value.
 */
using System;
using System.Configuration;

namespace MyLibrary
{
    /// <summary>
    /// 頁面設定
    /// </summary>
    public static class WebPage
    {
        /// <summary>
        /// 取得頁面設定：預設值由 Web.config 的 appSettings「頁面.屬性」覆寫
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pPageName">頁面名稱</param>
        /// <returns></returns>
        public static T GetPageSettingsByModel<T>(string pPageName) where T : new()
        {
            T jSettings = new T();
            foreach (var jProperty in typeof(T).GetProperties())
            {
                // For example, page "FrmTask" and property "MaxCount" read the key
                // "FrmTask.MaxCount".
                string jValue = ConfigurationManager.AppSettings[pPageName + "." + jProperty.Name];
                if (jValue != null && jProperty.CanWrite)
                    jProperty.SetValue(jSettings, Convert.ChangeType(jValue, jProperty.PropertyType));
            }
            return jSettings;
        }
    }
}
