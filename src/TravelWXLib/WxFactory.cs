/*
 * Reads the header of a WeChat XML message and turns CreateTime from Unix seconds into UTC. A
 * missing string element gives null, but a missing CreateTime throws, because the long cast needs
 * a value; malformed XML throws in Parse.
 */
using System;
using System.Xml.Linq;
using TravelWXLib.Models;

namespace TravelWXLib
{
    public static class WxFactory
    {
        public static WxBaseMessage ParseFromXml(string xml)
        {
            var root = XElement.Parse(xml);
            return new WxBaseMessage
            {
                ToUser = (string)root.Element("ToUserName"),
                FromUser = (string)root.Element("FromUserName"),
                CreateTime = DateTimeOffset.FromUnixTimeSeconds((long)root.Element("CreateTime")).UtcDateTime,
                MsgType = (string)root.Element("MsgType")
            };
        }
    }
}
