/*
 * Sends mail and SMS traffic to local processes started through LocalServer.Start. The mail test
 * runs an aiosmtpd server that stores messages in a fresh maildir. It then parses the single
 * stored file with ParseSingle and Unquote, which undo the header and body encodings enough to
 * compare addresses, subject, body and priority. The mobile test runs the repository's Python
 * script under stubs. It checks the results from MobileHelper and what the script printed to the
 * shared Output buffer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class MailMobileTests
    {
        [Fact]
        public void MailReachesTwoAddresses()
        {
            string maildir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The Mailbox handler expects a maildir with tmp, new and cur folders.
            foreach (string sub in new[] { "tmp", "new", "cur" })
                Directory.CreateDirectory(Path.Combine(maildir, sub));
            int port = LocalServer.FreePort();
            // Passing the port makes Start wait until the server accepts connections before
            // sending.
            using (Process smtp = LocalServer.Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + maildir, port))
            {
                try
                {
                    // Two recipients are given in one string separated by a semicolon, and both
                    // must appear in the same message.
                    MailHelper.Send("user", "pw", "127.0.0.1", "发件人", "from@util.test", "a@util.test; b@util.test", "测试主题", "<b>正文</b>", port, (int)MailPriority.High, false, true);
                }
                finally
                {
                    smtp.Kill();
                }
            }
            // Exactly one message file must have been delivered into new.
            MailMessage received = ParseSingle(Directory.GetFiles(Path.Combine(maildir, "new")).Single());
            Assert.Contains("a@util.test", received.To.ToString());
            Assert.Contains("b@util.test", received.To.ToString());
            Assert.Equal("测试主题", received.Subject);
            Assert.Equal("from@util.test", received.From.Address);
            Assert.Equal("发件人", received.From.DisplayName);
            Assert.Equal("<b>正文</b>", received.Body);
            // High priority shows up as an Importance header.
            Assert.Equal("high", received.Headers["Importance"]);
        }

        /// <summary>Reads the headers this test checks, and the body, of one stored mail.</summary>
        private static MailMessage ParseSingle(string file)
        {
            // Line endings are normalised to LF first so the split and later replaces work for
            // either style; the first blank line then separates headers from body.
            string[] parts = File.ReadAllText(file).Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
            // Continuation lines starting with a space or tab are joined to the header above them.
            string[] headers = parts[0].Replace("\n ", " ").Replace("\n\t", " ").Split('\n');
            // Takes the first header whose name matches case-insensitively and decodes every UTF-8
            // encoded word in its value. B words are decoded as Base64, and Q words have
            // underscores turned into spaces before Unquote. Whitespace after each encoded word is
            // dropped so adjacent words join.
            Func<string, string> header = name => Regex.Replace(headers.First(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)).Substring(name.Length + 1).Trim(),
                @"=\?utf-8\?([BQ])\?([^?]*)\?=\s*", m => m.Groups[1].Value == "B" ? Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[2].Value)) : Unquote(m.Groups[2].Value.Replace('_', ' ')), RegexOptions.IgnoreCase);
            // MailMessage needs a recipient in its constructor, so the first To address is used
            // there and the whole list is added next.
            MailMessage message = new MailMessage(new MailAddress(header("From")), new MailAddress(header("To").Split(',')[0]));
            message.To.Add(header("To"));
            message.Subject = header("Subject");
            message.Headers["Importance"] = header("Importance");
            string encoding = header("Content-Transfer-Encoding");
            // Body decoding follows Content-Transfer-Encoding; for quoted-printable, soft line
            // breaks (an equals sign before the newline) are removed first.
            message.Body = encoding == "base64" ? Encoding.UTF8.GetString(Convert.FromBase64String(parts[1])) : encoding == "quoted-printable" ? Unquote(parts[1].Replace("=\n", "")) : parts[1];
            return message;
        }

        /// <summary>Quoted-printable text: each =XX is one UTF-8 byte.</summary>
        private static string Unquote(string text)
        {
            // Splitting with a capture group keeps each =XX match as its own piece; those pieces
            // become single bytes, the rest is encoded as UTF-8, and all bytes are decoded
            // together. For example a=3Db splits into a, =3D and b, giving bytes 61 3D 62 and the
            // text a=b. Only uppercase hex digits are matched.
            return Encoding.UTF8.GetString(Regex.Split(text, "(=[0-9A-F]{2})").SelectMany(piece => piece.Length == 3 && piece[0] == '=' ? new[] { Convert.ToByte(piece.Substring(1), 16) } : Encoding.UTF8.GetBytes(piece)).ToArray());
        }

        [Fact]
        public void SmsAndNumberLookUpsThroughTheServices()
        {
            string server = Path.Combine(LocalServer.RepoRoot(), "stubs", "mobile-services", "server.py");
            // The script is given port 18480, and Start waits until it listens there.
            using (Process services = LocalServer.Start("python3", "\"" + server + "\" 18480", 18480))
            {
                try
                {
                    Assert.True(MobileHelper.SmsSend_YmUrl("KEY-1", "pw", new DateTime(2030, 1, 2, 3, 4, 5), "13812345678,18612345678", "您的验证码是 1234", "01"));
                    // Empty message text is refused.
                    Assert.False(MobileHelper.SmsSend_YmUrl("KEY-1", "pw", DateTime.Now, "13812345678", "", "01"));
                    // A ten-digit number is refused.
                    Assert.False(MobileHelper.SmsSend_YmUrl("KEY-1", "pw", DateTime.Now, "1381234567", "短信", "01"));
                    // The QueryAPI calls return the service reply as received, so the test looks
                    // for fragments or the whole text.
                    Assert.Contains("catName:'中国移动'", MobileHelper.QueryAPI_TB("13812345678"));
                    Assert.Contains("telString:'13312345678'", MobileHelper.QueryAPI_TB("13312345678"));
                    Assert.Equal("/*fgg_again*/phone({\"meta\": {\"result\": \"0\", \"result_info\": \"\", \"jump_url\": \"\"}, \"data\": {\"operator\": \"联通\", \"area\": \"\", \"area_operator\": \"联通\"}})", MobileHelper.QueryAPI_BFB("18612345678"));
                }
                finally
                {
                    services.Kill();
                }
            }
            // Read under the lock because lines are appended from other threads; the send time
            // shows up formatted as 20300102030405.
            lock (LocalServer.Output)
                Assert.Contains("sms to 13812345678,18612345678 at 20300102030405: 您的验证码是 1234", LocalServer.Output.ToString());
        }
    }
}
