// Stand-in written for this project: a minimal mail server (SMTP without TLS) that plays the
// outside mail server. It accepts any sender, recipients and credentials and stores each
// message's raw DATA as <timestamp>-<n>.eml in the mail folder, so tests can read the mails.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandInServices
{
    public class SmtpReceiver
    {
        readonly int m_Port;
        readonly string m_MailDir;
        int m_Count;

        public SmtpReceiver(int port, string mailDir)
        {
            m_Port = port;
            m_MailDir = mailDir;
        }

        public void Start()
        {
            Directory.CreateDirectory(m_MailDir);
            var listener = new TcpListener(IPAddress.Loopback, m_Port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Task.Run(() => Serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 127.0.0.1 stand-in SMTP ready");
                    int recipients = 0;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        string arg = line.Length > verb.Length ? line.Substring(verb.Length + 1).Trim() : "";
                        switch (verb)
                        {
                            case "EHLO":
                                writer.WriteLine("250-127.0.0.1 greets " + arg);
                                writer.WriteLine("250-8BITMIME");
                                writer.WriteLine("250 AUTH LOGIN PLAIN");
                                break;
                            case "HELO": writer.WriteLine("250 127.0.0.1"); break;
                            case "AUTH":
                                var parts = arg.Split(' ');
                                if (parts[0].ToUpperInvariant() == "LOGIN")
                                {
                                    if (parts.Length < 2) { writer.WriteLine("334 VXNlcm5hbWU6"); reader.ReadLine(); }
                                    writer.WriteLine("334 UGFzc3dvcmQ6"); reader.ReadLine();
                                }
                                else if (parts.Length < 2) { writer.WriteLine("334 "); reader.ReadLine(); }
                                writer.WriteLine("235 2.7.0 Authentication successful");
                                break;
                            case "MAIL": recipients = 0; writer.WriteLine("250 OK"); break;
                            case "RCPT": recipients++; writer.WriteLine("250 OK"); break;
                            case "RSET": recipients = 0; writer.WriteLine("250 OK"); break;
                            case "NOOP": writer.WriteLine("250 OK"); break;
                            case "QUIT": writer.WriteLine("221 Bye"); return;
                            case "DATA":
                                if (recipients == 0) { writer.WriteLine("503 RCPT first"); break; }
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                var message = new StringBuilder();
                                // If the connection closes before the lone dot, the loop ends on
                                // null and the lines so far are still saved as a message, unlike a
                                // standard SMTP server, which discards a DATA transfer that never
                                // reached its end.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                                string file = Save(message.ToString());
                                recipients = 0;
                                writer.WriteLine("250 OK stored as " + Path.GetFileName(file));
                                break;
                            default: writer.WriteLine("500 Command not recognized"); break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SMTP connection failed: " + ex.Message);
            }
        }

        string Save(string message)
        {
            string name = string.Format("{0:yyyyMMdd'T'HHmmssfff}-{1}.eml", DateTime.UtcNow, Interlocked.Increment(ref m_Count));
            string path = Path.Combine(m_MailDir, name);
            File.WriteAllText(path, message, new UTF8Encoding(false));
            Console.WriteLine("SMTP message stored in " + path);
            return path;
        }
    }
}
