using System.Net.Mail;
using System.Net.Configuration;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    ///<summary>
    ///邮件发送类
    ///</summary>
    public sealed class MailHelper
    {
        /// <summary>
        /// Defaults are port 25 with SSL on and useCredt off; priority is a plain int that stays 0
        /// unless given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Send(string userName, string password, string smtpHost, string nickName, string strfrom, string strto, string title, string content, int port = 25, int priority = 0, bool enablessl = true, bool useCredt = false)
        {
        }
    }
}
