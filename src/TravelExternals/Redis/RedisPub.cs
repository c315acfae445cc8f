/*
 * Serializes each WeChat event model to JSON and pushes it onto the head of the Redis list
 * WeixinEventPool.
 */
using System.Configuration;
using Newtonsoft.Json;
using StackExchange.Redis;
using TravelEntities.Models;

namespace TravelExternals.Redis
{
    public static class RedisPub
    {
        /// <summary>
        /// Opened once, from the Redis app setting, when the class is first used; every push shares
        /// this connection.
        /// </summary>
        private static readonly ConnectionMultiplexer _redis = ConnectionMultiplexer.Connect(ConfigurationManager.AppSettings["Redis"]);

        public static void PushWeixinEvent(WeixinEventModel model)
        {
            _redis.GetDatabase().ListLeftPush("WeixinEventPool", JsonConvert.SerializeObject(model));
        }
    }
}
