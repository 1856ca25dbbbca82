using System;
using System.Web;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    ///<summary>
    /// 移动助手公共类
    ///<summary>
    public sealed class MobileHelper
    {
        /// <summary>
        /// Credentials come in on every call rather than from settings, and only a bool comes back,
        /// so no failure reason reaches the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SmsSend_YmUrl(string cdkey, string password, DateTime sendTime, string mobiles, string message, string addSerial)
        {

            return true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string QueryAPI_TB(string mobile)
        {

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string QueryAPI_BFB(string mobile)
        {
            return null;
        }
    }
}
