// Stand-in for Tencent's WXBizMsgCrypt (WeChat's message-crypto library, not served by any registry here):
// a working replacement of the two members that WXController calls, written from WeChat's published message format.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Tencent
{
    public class WXBizMsgCrypt
    {
        private const int ValidateSignatureError = -40001;
        private const int ParseXmlError = -40002;
        private const int DecryptAesError = -40007;
        private const int ValidateAppIdError = -40005;

        private readonly string _token;
        private readonly string _encodingAESKey;
        private readonly string _appId;

        public WXBizMsgCrypt(string token, string encodingAESKey, string appId)
        {
            _token = token;
            _encodingAESKey = encodingAESKey;
            _appId = appId;
        }

        public int DecryptMsg(string msgSignature, string timeStamp, string nonce, string postData, ref string msg)
        {
            string encrypt;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(postData);
                encrypt = doc.DocumentElement["Encrypt"].InnerText;
            }
            catch (Exception)
            {
                return ParseXmlError;
            }

            var parts = new[] { _token, timeStamp, nonce, encrypt };
            Array.Sort(parts, string.CompareOrdinal);
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(parts)));
                if (BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() != msgSignature)
                    return ValidateSignatureError;
            }

            byte[] plain;
            try
            {
                // This stub never checks the key length and also reports bad Base64 as -40007;
                // Tencent's class returns -40004 when the key is not 43 characters and -40010 for
                // undecodable Base64.
                var key = Convert.FromBase64String(_encodingAESKey + "=");
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.None;
                    aes.Key = key;
                    aes.IV = key.Take(16).ToArray();
                    var cipher = Convert.FromBase64String(encrypt);
                    plain = aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                }
                int pad = plain[plain.Length - 1];
                int length = (plain[16] << 24) | (plain[17] << 16) | (plain[18] << 8) | plain[19];
                if (Encoding.UTF8.GetString(plain, 20 + length, plain.Length - pad - 20 - length) != _appId)
                    return ValidateAppIdError;
                msg = Encoding.UTF8.GetString(plain, 20, length);
                return 0;
            }
            catch (Exception)
            {
                return DecryptAesError;
            }
        }
    }
}
