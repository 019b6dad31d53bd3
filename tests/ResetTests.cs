/*
 * Tests for the forgot-password, forgot-client-password and client-report endpoints that follow
 * each reply through to its outcome. The static constructor stores the mail and reset-address
 * settings, and it runs before the first test of the class creates an instance. Each reset test
 * finds the saved .eml file for its unique address, pulls the short link from the body, reads the
 * redirect target without loading it, and decrypts the token at the end of that target. The theory
 * checks the status and text returned for bad input.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    /// <summary>Password-reset mails and report links, through the stand-in SMTP receiver and URL shortener.</summary>
    public class ResetTests
    {
        /// <summary>
        /// Stored as the reset address parameter; each redirect target must start with it, followed
        /// by the page path.
        /// </summary>
        const string ResetSite = "https://booking.example.com/customer";
        /// <summary>
        /// Saved mails are read from a mail folder under CBAPI_RUN, or under a default run folder
        /// when that variable is unset.
        /// </summary>
        static readonly string MailDir = Path.Combine(Environment.GetEnvironmentVariable("CBAPI_RUN") ?? "/tmp/cbapi", "mail");
        /// <summary>
        /// Redirects are not followed, so the 302 and its Location header can be read instead of
        /// the target page being fetched. A single client serves every call.
        /// </summary>
        static readonly HttpClient NoRedirect = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        static ResetTests()
        {
            // The mail settings the two reset jobs read, pointing at this run's SMTP receiver.
            var smtp = Environment.GetEnvironmentVariable("CBAPI_SMTP") ?? "2525";
            // Each setting is upserted, so values stored by an earlier run are overwritten rather
            // than causing a conflict.
            foreach (var (name, value) in new[] { ("BOOKING.SENDERADDRESS", "bookings@example.com"), ("BOOKING.EMAILSUPPLIERLOGIN", "mailer"),
                ("BOOKING.EMAILSUPPLIERPASSWORD", "mailer-secret"), ("BOOKING.EMAILSUPPLIERUSESSL", "false"), ("BOOKING.EMAILSUPPLIERPORT", smtp),
                ("BOOKING.EMAILSUPPLIERSMTP", "127.0.0.1"), ("CUSTOMERAPI.FORGOTPSWDURI", ResetSite) })
                Api.Sql("INSERT INTO parameters (name, value) VALUES (@p0, @p1) ON CONFLICT (name) DO UPDATE SET value = @p1", name, value);
        }

        // The body of the mail sent to this address (base64 bodies decoded).
        static string Mail(string to)
        {
            // The To header is matched case-insensitively at the start of any line, with the
            // address escaped. Single requires exactly one saved mail for the address, which is
            // why each test makes a unique one.
            var text = Directory.GetFiles(MailDir, "*.eml").Select(File.ReadAllText)
                .Single(m => Regex.IsMatch(m, "^To: .*" + Regex.Escape(to), RegexOptions.Multiline | RegexOptions.IgnoreCase));
            // The headers end at the first empty line, "\r\n\r\n"; skipping its four characters
            // leaves the body.
            var split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var body = text.Substring(split + 4);
            // Only a base64 transfer-encoding header makes the body be decoded, as UTF-8; any
            // other body is returned as read.
            return text.Substring(0, split).Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : body;
        }

        // Where the mail's short link leads.
        static string Follow(string shortUrl)
        {
            // The call blocks on the request, and any status other than 302 fails the test here.
            var response = NoRedirect.GetAsync(shortUrl).Result;
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            return response.Headers.Location.OriginalString;
        }

        // The reset token at the end of a reset address, decrypted.
        static JObject Token(string address) => JObject.Parse(Api.Decrypt(Uri.UnescapeDataString(address.Substring(address.LastIndexOf('/') + 1))
            .Replace("#FWSL", "/").Replace("#PLS", "+"), "TOKEN_SALT_PLACEHOLDER"));

        /// <summary>
        /// Takes the first http link whose path is /s/ followed by word characters. With no such
        /// link the result is empty, and Follow then fails.
        /// </summary>
        static string ShortLink(string mail) => Regex.Match(mail, @"http://\S+/s/\w+").Value;

        [Fact]
        public void ForgotPasswordMailsALinkToTheResetPage()
        {
            var a = Api.NewAccount();
            var email = Api.Unique("fp") + "@example.com";
            var contact = Api.Id("INSERT INTO contact (refclient, email, login) VALUES (@p0, @p1, @p1) RETURNING id", a.ClientId, email);
            var passenger = Api.Id("INSERT INTO passenger (refclient, refcontact) VALUES (@p0, @p1) RETURNING id", a.ClientId, contact);
            // No token is sent, and the address is upper-cased, so the test expects the lookup to
            // ignore case. The reply is the passenger id, not the contact or client id.
            var (status, id) = Api.Post("api/ForgotPassword", new { RefClient = a.ClientId, Email = email.ToUpper() }, null);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(passenger, (long)id);
            var mail = Mail(email);
            Assert.Contains("Hello " + email.ToUpper(), mail);
            var address = Follow(ShortLink(mail));
            Assert.StartsWith(ResetSite + "/WebBooking/ResetPassword/", address);
            // HiddenRefClient in the token holds the passenger id, and HiddenEmail holds the
            // address as typed.
            var token = Token(address);
            Assert.Equal(passenger, (long)token["HiddenRefClient"]);
            Assert.Equal(email.ToUpper(), (string)token["HiddenEmail"]);
        }

        [Fact]
        public void ForgotClientPasswordMailsTheAccountHolderALinkToTheResetPage()
        {
            var a = Api.NewAccount();
            var email = Api.Unique("fc") + "@example.com";
            Api.Sql("UPDATE client SET defaultcontactemail = @p1 WHERE id = @p0", a.ClientId, email);
            // The account is found by its number and its default contact email. The reply is the
            // client id, and the link leads to PasswordReset rather than ResetPassword.
            var (status, id) = Api.Post("api/ForgotClientPassword", new { AccountNumber = a.AccountNo, Email = email }, null);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(a.ClientId, (long)id);
            var address = Follow(ShortLink(Mail(email)));
            Assert.StartsWith(ResetSite + "/WebBooking/PasswordReset/", address);
            Assert.Equal(a.ClientId, (long)Token(address)["HiddenRefClient"]);
        }

        [Fact]
        public void ClientReportsGivesAShortLinkToTheEncryptedReportAddress()
        {
            var a = Api.NewAccount();
            // The decrypted data keeps only the year and month of each date; the days are dropped.
            var (status, result) = Api.Post("api/ClientReports", new { ClientId = a.ClientId, FromDate = "2026-01-15", ToDate = "2026-03-01", BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            var address = Follow((string)result["Url"]);
            Assert.Contains("/reports?data=", address);
            var data = Uri.UnescapeDataString(address.Substring(address.IndexOf("data=", StringComparison.Ordinal) + 5));
            Assert.Equal($"clientId={a.ClientId}&fromDate=2026-01&toDate=2026-03", Api.Decrypt(data));
        }

        // {client}, {acc} are the account's; {email} is an address of an inactive contact of it.
        [Theory]
        [InlineData("api/ForgotPassword", "null", 400, "Invalid or empty forgot password.")]
        [InlineData("api/ForgotPassword", "{'RefClient':0,'Email':'{email}'}", 400, "Invalid or empty refClient.")]
        [InlineData("api/ForgotPassword", "{'RefClient':{client},'Email':''}", 400, "Invalid or empty email.")]
        [InlineData("api/ForgotPassword", "{'RefClient':{client},'Email':'nobody@example.com'}", 203, "Invalid email address.")]
        [InlineData("api/ForgotPassword", "{'RefClient':{client},'Email':'{email}'}", 203, "Invalid email address.")]
        [InlineData("api/ForgotClientPassword", "null", 400, "Invalid or empty forgot password.")]
        [InlineData("api/ForgotClientPassword", "{'AccountNumber':'','Email':'{email}'}", 400, "Invalid or empty refClient.")]
        [InlineData("api/ForgotClientPassword", "{'AccountNumber':'{acc}','Email':''}", 400, "Invalid or empty email.")]
        [InlineData("api/ForgotClientPassword", "{'AccountNumber':'{acc}','Email':'nobody@example.com'}", 203, "Invalid email address.")]
        [InlineData("api/ClientReports", "{'ClientId':0,'BookingApiKey':'x'}", 400, "ClientId must be greater than zero., FromMonth is required., ToMonth is required.")]
        [InlineData("api/ClientReports", "null", 400, "Invalid or empty ClientReport")]
        public void MistakesGetTheResponseTheCodeGives(string path, string body, int status, string text)
        {
            var a = Api.NewAccount();
            var email = Api.Unique("in") + "@example.com";
            var contact = Api.Id("INSERT INTO contact (refclient, email, isactive) VALUES (@p0, @p1, false) RETURNING id", a.ClientId, email);
            Api.Sql("INSERT INTO passenger (refclient, refcontact) VALUES (@p0, @p1)", a.ClientId, contact);
            // The placeholders are filled in first, then single quotes become double quotes to
            // form JSON; the body "null" is sent as a literal null.
            var (code, result) = Api.Post(path, body.Replace("{client}", a.ClientId.ToString()).Replace("{acc}", a.AccountNo).Replace("{email}", email).Replace('\'', '"'), a.Token);
            // Status 203 answers both an unknown address and an inactive contact's address. The
            // expected text may appear anywhere in the reply.
            Assert.Equal(status, (int)code);
            Assert.Contains(text, result.ToString());
        }
    }
}
