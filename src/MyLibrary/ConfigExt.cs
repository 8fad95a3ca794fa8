using System.Configuration;

namespace MyLibrary
{
    /// <summary>
    /// 設定檔擴充
    /// </summary>
    public static class ConfigExt
    {
        /// <summary>
        /// 取得 Web.config 的資料庫連線字串
        /// </summary>
        /// <param name="pConfig">連線字串名稱</param>
        /// <returns></returns>
        public static string GetConnectionString(EnumExt.ConfigEnum pConfig)
        {
            // A missing Web.config entry for this enum name gives a null entry, so this throws
            // NullReferenceException.
            return ConfigurationManager.ConnectionStrings[pConfig.ToString()].ConnectionString;
        }
    }
}
