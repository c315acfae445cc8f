/*
 * Handles the WeChat server callback. GET requests with an echostr are verified by recomputing the
 * SHA-1 signature over token, timestamp and nonce, and the echostr is echoed back. POST requests
 * carry encrypted message XML, which is decrypted with the token, AES key and app id from the
 * shared AppInfoModel instance. The decrypted message is queued to Redis as a WeixinEventModel,
 * then parsed so an immediate XML reply can be built. Other GET shapes return an empty text body
 * or an empty xml element.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using TravelEntities.Models;
using TravelExternals.Redis;
using TravelWXLib;
using TravelWXLib.Models;


namespace TravelWeb.Controllers
{
    public class WXController : ApiController
    {
        /// <summary>
        /// Fetched once when the type initializes and shared by all requests.
        /// </summary>
        private static AppInfoModel _wxInfo = AppInfoModel.GetInstance();

        [HttpPost]
        public HttpResponseMessage Post(string signature, string timestamp, string nonce)
        {
            // Blocks on the async read to get the raw encrypted body before decryption.
            var postData = Request.Content.ReadAsStringAsync().Result;

            var eventModel = new WeixinEventModel(signature, timestamp, nonce);
            var wxc = new Tencent.WXBizMsgCrypt(_wxInfo.ServerToken, _wxInfo.EncodingAESKey, _wxInfo.AppId);
            string originXml = string.Empty;
            int decryptResult = wxc.DecryptMsg(signature, timestamp, nonce, postData, ref originXml);
            // Any non-zero DecryptMsg code ends the request with 400, and no event is queued.
            if (decryptResult != 0)
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
            eventModel.Xml = originXml;

            //发布Redis事件，供Worker从事件池取出处理
            RedisPub.PushWeixinEvent(eventModel);
            // The Redis push happens before this reply is built, so the event is queued even for
            // message types that only get "success".
            var responseStr = getResponseMessage(WxFactory.ParseFromXml(originXml));
            var response = new HttpResponseMessage
            {
                Content = new StringContent(responseStr, Encoding.UTF8, "application/xml")
            };
            return response;
        }

        public HttpResponseMessage Get(string signature, string timestamp, string nonce,string echostr)
        {
            // Token, timestamp and nonce are sorted with the default string comparer and joined.
            // For example, nonce "42", timestamp "1500" and token "abc" sort to "1500", "42",
            // "abc" and join to "150042abc".
            var sArr = new List<string> { _wxInfo.ServerToken, timestamp, nonce };
            sArr.Sort();
            string tmpStr = sArr[0] + sArr[1] + sArr[2];
            var sha1 = new SHA1CryptoServiceProvider();
            var sha1arr = sha1.ComputeHash(Encoding.ASCII.GetBytes(tmpStr));
            // BitConverter gives dash-separated uppercase hex pairs; removing the dashes and
            // lowering the case yields the 40-character hex digest that is compared.
            string mySignature = BitConverter.ToString(sha1arr).Replace("-", "").ToLowerInvariant();
            if (string.IsNullOrEmpty(signature) || !string.Equals(mySignature, signature, StringComparison.OrdinalIgnoreCase))
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
            var wxAppRuntime = new WXAppRuntime();
            // Only a matching signature is stored, and echostr is then returned as the body.
            wxAppRuntime.SaveSignature(signature);
            var response = new HttpResponseMessage
            {
                Content = new StringContent(echostr, Encoding.UTF8, "application/text")
            };
            return response;
        }


        /// <summary>
        /// Requests with the signature fields but no echostr get an empty text body, with no check.
        /// </summary>
        public HttpResponseMessage Get(string signature, string timestamp, string nonce)
        {
            var resp = "";
            var response = new HttpResponseMessage
            {
                Content = new StringContent(resp, Encoding.UTF8, "application/text")
            };
            return response;
        }

    public HttpResponseMessage Get()
    {
            var resp = "<xml></xml>";
            var response = new HttpResponseMessage
            {

                Content = new StringContent(resp, Encoding.UTF8, "application/xml")
            };
            return response;
        }


        /// <summary>
        /// Text, image, voice, video and event messages get a reply sent back to the sender, with
        /// To and From swapped and MsgType transfer_customer_service. CreateTime is written as Unix
        /// seconds, and an unspecified DateTime kind is read as local time. Music, news and any
        /// other type get the plain "success" string.
        /// </summary>
        private static string getResponseMessage(WxBaseMessage msg)
        {
            string resp = "success";
            switch (msg.MsgType)
            {
                case WxMsgTypeConst.Image:
                case WxMsgTypeConst.Text:
                case WxMsgTypeConst.Event:
                case WxMsgTypeConst.Voice:
                case WxMsgTypeConst.Video:
                    resp = $"<xml><ToUserName><![CDATA[{msg.FromUser}]]></ToUserName><FromUserName><![CDATA[{msg.ToUser}]]></FromUserName><CreateTime>{new DateTimeOffset(msg.CreateTime).ToUnixTimeSeconds()}</CreateTime><MsgType><![CDATA[transfer_customer_service]]></MsgType></xml>";
                    break;
                case WxMsgTypeConst.Music:
                    break;
                case WxMsgTypeConst.News:
                    break;
            }

            return resp;
        }

    }
}
