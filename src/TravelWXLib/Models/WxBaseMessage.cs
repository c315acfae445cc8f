/*
 * Header fields common to every WeChat XML message, as WxFactory.ParseFromXml fills them.
 */
using System;

namespace TravelWXLib.Models
{
    public class WxBaseMessage
    {
        public string ToUser { get; set; }
        public string FromUser { get; set; }
        public DateTime CreateTime { get; set; }
        public string MsgType { get; set; }
    }
}
