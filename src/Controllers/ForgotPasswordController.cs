/*
 * Handles a forgot-password POST: once the body has a positive RefClient and an email, it asks
 * DataProvider whether the email belongs to an active contact, then builds a reset link, shortens
 * it, and mails it. The link base comes from the CUSTOMERAPI.FORGOTPSWDURI parameter, the token
 * from AccountActivationModel.GenerateToken, and the short form from the service at
 * Settings.ShortenerUri. The SMTP settings come from the same parameter list and are written into
 * the static SLib.TDSmptClient before sending. No Authorize filter is applied to this controller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SLib.Logger;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using System.IO;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [CompressContent]
    public class ForgotPasswordController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<HttpResponseMessage> Post([FromBody]ForgotPasswordBodyModel forgotPasswordBodyModel)
        {
            try
            {
                if (forgotPasswordBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty forgot password.");
                }
                // Zero and negative RefClient values are both rejected.
                if (forgotPasswordBodyModel.RefClient <= 0)
                {
                    return InvalidParameterValue("Invalid or empty refClient.");
                }
                if (string.IsNullOrEmpty(forgotPasswordBodyModel.Email))
                {
                    return InvalidParameterValue("Invalid or empty email.");
                }
                return await GetForgotPassword(forgotPasswordBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetForgotPassword(ForgotPasswordBodyModel forgotPasswordBodyModel)
        {
            Settings settings = Settings.Instance;
            string email = string.Empty;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("ForgotPassword(email:{0})", forgotPasswordBodyModel.Email);
            }

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("ForgotPassword");
            }

            try
            {
                email = forgotPasswordBodyModel.Email;
                // The tuple gives the contact id, null when nothing matched, and whether that
                // contact is active; both must hold to continue.
                var (id, isActive) = await DataProvider.VerifyContactEmail(forgotPasswordBodyModel);
                if (!id.HasValue || !isActive)
                {
                    // An unknown address and an inactive one get the same 203 reply, so the caller
                    // cannot tell them apart.
                    return Request.CreateResponse(HttpStatusCode.NonAuthoritativeInformation, "Invalid email address.");
                }

                List<ParametersModel> allSetting =  new List<ParametersModel>();
                allSetting = await DataProvider.GetParameters();
                AccountActivationModel model = new AccountActivationModel();
                model.Email = forgotPasswordBodyModel.Email;
                model.Id = id;
                // Each name is compared upper-cased, so stored names match in any case; if a name
                // is absent, Find returns null and reading Value throws into the catch below, and
                // the Convert calls likewise throw on text that is not a boolean or an integer.
                string mailFrom = allSetting.Find(o => o.Name.ToUpper() == "BOOKING.SENDERADDRESS").Value;
                string emailSupplierLogin = allSetting.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERLOGIN").Value;
                string emailSupplierPassword = allSetting.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERPASSWORD").Value;
                bool emailSupplierUseSSL = Convert.ToBoolean(allSetting.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERUSESSL").Value);
                int emailSupplierPort = Convert.ToInt32(allSetting.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERPORT").Value);
                string emailSupplierSMTP = allSetting.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERSMTP").Value;
                // WebRequest.Create serves only to parse the configured URI; no request is sent,
                // and its scheme, authority and path become the link base.
                var request = WebRequest.Create(allSetting.Find(o => o.Name.ToUpper() == "CUSTOMERAPI.FORGOTPSWDURI").Value);
                 
                string token = model.GenerateToken();
                string rootUrl = $"{request.RequestUri.Scheme}://{request.RequestUri.Authority}{request.RequestUri.AbsolutePath}/WebBooking/ResetPassword/{HttpUtility.UrlEncode(token)}";
                // The full link is URL-encoded again and appended as-is to ShortenerUri, so that
                // setting must end where the long URL is expected.
                Uri tinyUrlAPI = new Uri(Settings.ShortenerUri + HttpUtility.UrlEncode(rootUrl));
                var webClient = new System.Net.WebClient();
                // The response body is used verbatim as the short link, and this call blocks the
                // request thread until it returns.
                string tinyUrl = webClient.DownloadString(tinyUrlAPI);
                 
                string body = string.Empty;
                string subject = "Password Reset Link";

                // The template is read from ForgotPassword.txt in the application's base
                // directory; a missing file throws into the catch.
                using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForgotPassword.txt")))
                {
                    body = reader.ReadToEnd();
                }
                if (!string.IsNullOrEmpty(body))
                {
                    // Every occurrence of @UserEmail and @URL is replaced; an empty template is
                    // sent as an empty body.
                    body = body.Replace("@UserEmail", email).Replace("@URL", tinyUrl);
                }

                // These are static properties, so the values stay set for any later use of
                // TDSmptClient in the process.
                SLib.TDSmptClient.SMTPHost = emailSupplierSMTP;
                SLib.TDSmptClient.SMTPPort = emailSupplierPort;
                SLib.TDSmptClient.Login = emailSupplierLogin;
                SLib.TDSmptClient.Password = emailSupplierPassword;
                SLib.TDSmptClient.EnableSSL = emailSupplierUseSSL;

                // A false result from SendMail is answered with 401 and a short message instead of
                // the contact id.
                if (!SLib.TDSmptClient.SendMail(mailFrom, "Example Chauffeur Service", new string[] { email }, null, subject, body))
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, "Could not send email.");
                }
                else
                {
                    if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    {
                        m_Log.DebugFormat("<== GetRequests result for ForgotPassword: {0}", JsonConvert.SerializeObject(id, Formatting.Indented), false);
                    }
                    // On success the body is the contact id found by VerifyContactEmail.
                    return Request.CreateResponse(HttpStatusCode.OK, id);
                }
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not execute forgot password", ex);
                }
                return InternalError("Could not execute forgot password", ex);
            }
        }
    }
}
