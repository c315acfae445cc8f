/*
 * Carries one WeChat request's signature, timestamp and nonce; Xml is set separately, and RedisPub
 * serializes the whole object as JSON.
 */
namespace TravelEntities.Models
{
    public class WeixinEventModel
    {
        public WeixinEventModel(string signature, string timestamp, string nonce)
        {
            Signature = signature;
            Timestamp = timestamp;
            Nonce = nonce;
        }

        public string Signature { get; set; }
        public string Timestamp { get; set; }
        public string Nonce { get; set; }
        public string Xml { get; set; }
    }
}
