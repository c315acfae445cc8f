/*
 * Holds the WeChat app id, server token and AES key, read once from appSettings into one shared
 * instance. The private setters keep the values fixed outside the class, and a missing setting
 * gives null.
 */
using System.Configuration;

namespace TravelWXLib.Models
{
    public class AppInfoModel
    {
        private static readonly AppInfoModel _instance = new AppInfoModel
        {
            AppId = ConfigurationManager.AppSettings["AppId"],
            ServerToken = ConfigurationManager.AppSettings["ServerToken"],
            EncodingAESKey = ConfigurationManager.AppSettings["EncodingAESKey"]
        };

        public static AppInfoModel GetInstance()
        {
            return _instance;
        }

        public string AppId { get; private set; }
        public string ServerToken { get; private set; }
        public string EncodingAESKey { get; private set; }
    }
}
