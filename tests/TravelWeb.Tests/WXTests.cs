/*
 * Tests the WeChat endpoint through the in-memory client shared with TravelApiTests. Sha1 and
 * Encrypt rebuild WeChat's signature and encrypted-message format from the configured token, AES
 * key and app id. The cases cover the GET server check, a POST that must decrypt, reply and
 * publish to Redis, and POSTs that must be refused.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using StackExchange.Redis;
using TravelWXLib.Models;
using Xunit;

namespace TravelWeb.Tests
{
    public class WXTests
    {
        private static readonly AppInfoModel Info = AppInfoModel.GetInstance();

        private static string Sha1(params string[] parts)
        {
            // The parts are sorted ordinally and then joined, because the signature is computed
            // over the sorted concatenation; the hash is written as lowercase hex.
            Array.Sort(parts, string.CompareOrdinal);
            return string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(string.Concat(parts))).Select(b => b.ToString("x2")));
        }

        // WeChat's encryption of a pushed message
        private static string Encrypt(string message, string appId)
        {
            // The configured key is Base64 without its final =: 43 characters plus = decode to 32
            // bytes, whose first 16 bytes also serve as the IV.
            var key = Convert.FromBase64String(Info.EncodingAESKey + "=");
            var text = Encoding.UTF8.GetBytes(message);
            // On a little-endian machine, Reverse turns BitConverter's bytes into the big-endian
            // four-byte length that the decryptor reads back.
            var length = BitConverter.GetBytes(text.Length).Reverse();
            // The layout is 16 filler bytes (zeros here), then the length, the message and the app
            // id.
            var plain = new byte[16].Concat(length).Concat(text).Concat(Encoding.UTF8.GetBytes(appId)).ToList();
            // Pads to a multiple of 32 with bytes holding the pad count, adding a whole 32-byte
            // run when already aligned: 70 bytes get 26 bytes of value 26.
            var pad = 32 - plain.Count % 32;
            plain.AddRange(Enumerable.Repeat((byte)pad, pad));
            using (var aes = Aes.Create())
            {
                // Mode stays at its default, CBC, and library padding is off because the bytes
                // added above already fill the blocks.
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                aes.IV = key.Take(16).ToArray();
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain.ToArray(), 0, plain.Count));
            }
        }

        private static HttpResponseMessage Send(HttpMethod method, string url, string body = null) =>
            TravelApiTests.Client.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : new StringContent(body) }).Result;

        [Fact]
        public void ServerCheck_EchoesOnlyWithTheRightSignature()
        {
            var signature = Sha1(Info.ServerToken, "1700000000", "n1");
            Assert.Equal("hello", Send(HttpMethod.Get, $"wx?signature={signature}&timestamp=1700000000&nonce=n1&echostr=hello").Content.ReadAsStringAsync().Result);
            // The same signature with the timestamp one higher no longer matches, so the server
            // must answer 400.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Get, $"wx?signature={signature}&timestamp=1700000001&nonce=n1&echostr=hello").StatusCode);
        }

        [Fact]
        public void Get_WithoutEchostr_AndWithoutParameters()
        {
            Assert.Equal("", Send(HttpMethod.Get, "wx?signature=s&timestamp=1&nonce=n").Content.ReadAsStringAsync().Result);
            Assert.Equal("<xml></xml>", Send(HttpMethod.Get, "wx").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Post_DecryptsPublishesAndHandsToCustomerService()
        {
            var nonce = Guid.NewGuid().ToString("N");
            var xml = "<xml><ToUserName>gh_1</ToUserName><FromUserName>user1</FromUserName><CreateTime>1700000000</CreateTime><MsgType>text</MsgType><Content>你好</Content></xml>";
            var encrypt = Encrypt(xml, Info.AppId);
            var response = Send(HttpMethod.Post, $"wx?signature={Sha1(Info.ServerToken, "1700000000", nonce, encrypt)}&timestamp=1700000000&nonce={nonce}",
                $"<xml><Encrypt>{encrypt}</Encrypt></xml>");
            var reply = response.Content.ReadAsStringAsync().Result;
            // The reply swaps the incoming ToUserName and FromUserName and keeps the CreateTime.
            Assert.Contains("<ToUserName><![CDATA[user1]]></ToUserName><FromUserName><![CDATA[gh_1]]></FromUserName><CreateTime>1700000000</CreateTime>", reply);
            Assert.Contains("transfer_customer_service", reply);

            // Opens its own Redis connection and reads the whole list; the random nonce picks out
            // this test's event, and 你好 can appear only in the decrypted XML, never in Base64.
            var pool = ConnectionMultiplexer.Connect(ConfigurationManager.AppSettings["Redis"]).GetDatabase().ListRange("WeixinEventPool").Select(e => e.ToString());
            Assert.Contains(pool, e => e.Contains(nonce) && e.Contains("你好"));
        }

        [Theory]
        [InlineData("", "n")]
        [InlineData("wxOtherApp", "")]
        [InlineData(null, "")]
        public void Post_RefusesWhatDoesNotDecrypt(string appId, string otherNonce)
        {
            // Case one encrypts correctly but signs with nonce n while the URL says nn; wxOtherApp
            // carries another app id; null sends 32 zero bytes that decrypt to no valid length or
            // app id.
            var encrypt = appId == null ? Convert.ToBase64String(new byte[32]) : Encrypt("<xml></xml>", appId == "" ? Info.AppId : appId);
            var url = $"wx?signature={Sha1(Info.ServerToken, "1", "n", encrypt)}&timestamp=1&nonce=n{otherNonce}";
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, url, $"<xml><Encrypt>{encrypt}</Encrypt></xml>").StatusCode);
            // A body that is not XML is refused as well.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, url, "not xml").StatusCode);
        }
    }
}
