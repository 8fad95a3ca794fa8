namespace MyLibrary
{
    /// <summary>
    /// 列舉集合
    /// </summary>
    public static class EnumExt
    {
        /// <summary>
        /// Web.config 連線字串名稱
        /// </summary>
        public enum ConfigEnum
        {
            /// <summary>
            /// 管理資料庫
            /// </summary>
            AdminDb
        }
    }
}
