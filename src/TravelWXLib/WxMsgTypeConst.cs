/*
 * Values to compare against WxBaseMessage.MsgType, which ParseFromXml copies unchanged from the
 * XML, so the case must match.
 */
namespace TravelWXLib
{
    // WeChat's MsgType values
    public static class WxMsgTypeConst
    {
        public const string Text = "text";
        public const string Image = "image";
        public const string Voice = "voice";
        public const string Video = "video";
        public const string Music = "music";
        public const string News = "news";
        public const string Event = "event";
    }
}
