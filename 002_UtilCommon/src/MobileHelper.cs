/*
 * Sends timed text messages and queries phone-number information through external HTTP services,
 * each reached through WebHelper.HttpGet at a base address that appSettings may override.
 */
using System;
using System.Configuration;
using System.Web;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    ///<summary>
    /// 移动助手公共类
    ///<summary>
    public sealed class MobileHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SmsSend_YmUrl(string cdkey, string password, DateTime sendTime, string mobiles, string message, string addSerial)
        {
            // Every value is URL-encoded as UTF-8 and sendtime is local time as yyyyMMddHHmmss;
            // the base address must end with a slash because the action name is appended directly.
            string url = GetBaseUrl("SmsYmUrl", "http://sdkhttp.eucp.b2m.cn/sdkproxy/") + "sendtimesms.action?cdkey=" + HttpUtility.UrlEncode(cdkey) + "&password=" + HttpUtility.UrlEncode(password)
                + "&phone=" + HttpUtility.UrlEncode(mobiles) + "&message=" + HttpUtility.UrlEncode(message) + "&addserial=" + HttpUtility.UrlEncode(addSerial) + "&sendtime=" + sendTime.ToString("yyyyMMddHHmmss");
            XmlDocument answer = new XmlDocument();
            answer.LoadXml(WebHelper.HttpGet(url).Trim());
            // Returns true only when the reply's /response/error node reads 0 after trimming; a
            // reply that is not XML makes LoadXml throw.
            return XmlHelper.GetNodeText(answer, "/response/error").Trim() == "0";
        }

        /// <summary>
        /// 接口地址：取 appSettings 中的设置，没有时用服务的公网地址
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetBaseUrl(string key, string defaultUrl)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultUrl;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string QueryAPI_TB(string mobile)
        {
            // This reply is decoded as GBK and returned as raw text without parsing.
            return WebHelper.HttpGet(GetBaseUrl("QueryApiTbUrl", "https://tcc.taobao.com/cc/json/mobile_tel_segment.htm") + "?tel=" + HttpUtility.UrlEncode(mobile), new WebRequestArgument { ResponseEncoding = "GBK" });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string QueryAPI_BFB(string mobile)
        {
            // The reply text is returned without parsing.
            return WebHelper.HttpGet(GetBaseUrl("QueryApiBfbUrl", "https://www.baifubao.com/callback") + "?cmd=1059&callback=phone&phone=" + HttpUtility.UrlEncode(mobile));
        }
    }
}
