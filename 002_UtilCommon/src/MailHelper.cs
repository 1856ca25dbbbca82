/*
 * Sends one HTML mail in UTF-8 through SMTP, with a sender display name, a recipient list and
 * optional login credentials.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Net.Configuration;
using System.Runtime.CompilerServices;

namespace Util.Common
{
    ///<summary>
    ///邮件发送类
    ///</summary>
    public sealed class MailHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Send(string userName, string password, string smtpHost, string nickName, string strfrom, string strto, string title, string content, int port = 25, int priority = 0, bool enablessl = true, bool useCredt = false)
        {
            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(strfrom, nickName, Encoding.UTF8);
                // Recipients may be separated by commas or semicolons; empty pieces are dropped
                // and each address is trimmed, so a trailing separator adds nothing.
                foreach (string to in strto.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    mail.To.Add(to.Trim());
                mail.Subject = title;
                mail.SubjectEncoding = Encoding.UTF8;
                mail.Body = content;
                mail.BodyEncoding = Encoding.UTF8;
                mail.IsBodyHtml = true;
                // Cast directly to MailPriority: 0 is Normal, 1 Low, 2 High.
                mail.Priority = (MailPriority)priority;
                using (SmtpClient client = new SmtpClient(smtpHost, port))
                {
                    client.EnableSsl = enablessl;
                    // Without useCredt no credentials are set at all.
                    if (useCredt)
                        client.Credentials = new NetworkCredential(userName, password);
                    client.Send(mail);
                }
            }
        }
    }
}
