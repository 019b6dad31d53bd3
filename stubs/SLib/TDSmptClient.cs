// Stand-in for the maker's SLib mail client (not available here): sends through System.Net.Mail.
using System.Net;
using System.Net.Mail;
using System.Text;

namespace SLib
{
    public static class TDSmptClient
    {
        public static string SMTPHost { get; set; }
        public static int SMTPPort { get; set; }
        public static string Login { get; set; }
        public static string Password { get; set; }
        public static bool EnableSSL { get; set; }

        public static bool SendMail(string from, string fromDisplayName, string[] to, string[] cc, string subject, string body, bool isHtml = false, Encoding encoding = null)
        {
            using (var message = new MailMessage { From = new MailAddress(from, fromDisplayName), Subject = subject, Body = body, IsBodyHtml = isHtml })
            using (var client = new SmtpClient(SMTPHost, SMTPPort) { EnableSsl = EnableSSL })
            {
                if (encoding != null) message.BodyEncoding = encoding;
                foreach (var address in to) message.To.Add(address);
                foreach (var address in cc ?? new string[0]) message.CC.Add(address);
                if (!string.IsNullOrEmpty(Login)) client.Credentials = new NetworkCredential(Login, Password);
                client.Send(message);
                return true;
            }
        }
    }
}
