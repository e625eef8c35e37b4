using System.Configuration;

namespace CommonLib.Crypt
{
    public static class Config
    {
        /// <summary>
        /// 读取调用程序 .config 文件 appSettings 中 key 的值,没有时为 null
        /// </summary>
        public static string ReadConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
