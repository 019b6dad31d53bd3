/*
 * Handles an HTTPS-only POST that emails a client a password reset link. Post checks that the
 * body, account number and email are present, then calls GetForgotPassword. GetForgotPassword
 * verifies the email through DataProvider and loads the mail and link settings from the stored
 * parameter list. It then builds a tokenized reset URL, shortens it through an external service
 * and fills the ForgotPassword.txt template. The mail is sent and the client id is returned on
 * success, 203 if the email is not verified, 401 if sending fails, or an internal error on any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json;

using SLib.Logger;

using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Filters;



namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// ForgotClientPasswordController class used to get client forgot password details
    /// </summary>
    [ForceHttps]
    [CompressContent]
    public class ForgotClientPasswordController : BaseController
    {
        #region Logging

        /// <summary>
        /// One logger shared by all instances, tagged with this controller's type.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Logging

        /// <summary>
        /// This method is used to verify the client email and send a password reset link to that email
        /// </summary>
        /// <param name="forgotCClientPasswordBodyModel"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> Post([FromBody] ForgotClientPasswordBodyModel forgotCClientPasswordBodyModel)
        {
            try
            {
                if (forgotCClientPasswordBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty forgot password.");
                }

                // Null and empty strings are rejected, but whitespace-only values pass and reach
                // the data layer.
                if (string.IsNullOrEmpty(forgotCClientPasswordBodyModel.AccountNumber))
                {
                    return InvalidParameterValue("Invalid or empty refClient.");
                }

                if (string.IsNullOrEmpty(forgotCClientPasswordBodyModel.Email))
                {
                    return InvalidParameterValue("Invalid or empty email.");
                }


                return await GetForgotPassword(forgotCClientPasswordBodyModel);
            }
            catch (Exception exc)
            {
                return InternalError(ex: exc);
            }
        }

        /// <summary>
        /// GetForgotPassword method is used to get the token for the changing the password
        /// </summary>
        /// <param name="forgotCClientPasswordBodyModel"></param>
        /// <returns></returns>
        private async Task<HttpResponseMessage> GetForgotPassword(ForgotClientPasswordBodyModel forgotCClientPasswordBodyModel)
        {
            #region Logging

            Settings settings = Settings.Instance;
            // Starts empty and is set inside the try. It later serves as both the recipient
            // address and the @UserEmail replacement.
            var email = string.Empty;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("ForgotClientPassword(email:{0})", forgotCClientPasswordBodyModel.Email);
            }

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("ForgotClientPassword");
            }

            #endregion Logging

            try
            {

                email = forgotCClientPasswordBodyModel.Email;

                ClientEmailVerifyModel clientEmail = new ClientEmailVerifyModel();
                // The lookup receives the whole request body, so account number and email are
                // verified together.
                clientEmail = await DataProvider.VerifyClientEmail(forgotCClientPasswordBodyModel);
                // Both conditions must hold: the email must be reported as existing and a client
                // id must be present, since that id goes into the reset token.
                if (clientEmail.IsEmailExist && clientEmail.ClientId != null)
                {
                    List<ParametersModel> parameterList = new List<ParametersModel>();
                    parameterList = await DataProvider.GetParameters();

                    ClientActivationModel clientActivationModel = new ClientActivationModel();
                    clientActivationModel.Email = forgotCClientPasswordBodyModel.Email;
                    clientActivationModel.Id = clientEmail.ClientId;

                    // Parameter names are compared after upper-casing, so stored names match in
                    // any case. A name that is absent makes Find return null, and the .Value
                    // access then throws into the catch below.
                    var senderEmail = parameterList.Find(o => o.Name.ToUpper() == "BOOKING.SENDERADDRESS").Value;
                    var emailSupplierLogin = parameterList.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERLOGIN").Value;
                    var emailSupplierPassword = parameterList.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERPASSWORD").Value;
                    // The SSL flag and port are converted from their stored string values. Text
                    // that does not convert throws and ends as an internal error.
                    var emailSupplierUseSSL = Convert.ToBoolean(parameterList.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERUSESSL").Value);
                    var emailSupplierSMTPPort = Convert.ToInt32(parameterList.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERPORT").Value);
                    var emailSupplierSMTP = parameterList.Find(o => o.Name.ToUpper() == "BOOKING.EMAILSUPPLIERSMTP").Value;

                    // The request object is only used to read the scheme, authority and path of
                    // the configured forgot-password URI.
                    WebRequest request = WebRequest.Create(parameterList.Find(o => o.Name.ToUpper() == "CUSTOMERAPI.FORGOTPSWDURI").Value);

                    var token = clientActivationModel.GenerateToken();
                    // The link is the configured URI's scheme, host and path followed by
                    // /WebBooking/PasswordReset/ and the URL-encoded token. Any query string on
                    // the configured URI is dropped.
                    var linkUrl = string.Format("{0}://{1}{2}/WebBooking/PasswordReset/{3}", request.RequestUri.Scheme, request.RequestUri.Authority, request.RequestUri.AbsolutePath, HttpUtility.UrlEncode(token));

                    // The full link is URL-encoded and appended directly to the shortener base
                    // address, so that address must end where the link value begins.
                    var uri = new Uri(Settings.ShortenerUri + HttpUtility.UrlEncode(linkUrl));

                    using (var client = new WebClient())
                    {
                        // The shortener's response body is taken verbatim as the link placed into
                        // the email.
                        string response = client.DownloadString(uri);
                        var ReadableEmail = string.Empty;
                        var mailSubject = "Password Reset Link";
                        // The template is read from the application's base directory each time a
                        // reset link is sent.
                        using (StreamReader streamReader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForgotPassword.txt")))
                        {
                            ReadableEmail = streamReader.ReadToEnd();
                        }
                        // If the template is empty, no placeholders are replaced and the empty
                        // body is sent.
                        if (!string.IsNullOrEmpty(ReadableEmail))
                        {
                            ReadableEmail = ReadableEmail.Replace("@UserEmail", email).Replace("@URL", response);
                        }

                        // The SMTP host, port, credentials and SSL flag are assigned from the
                        // parameters right before sending, so this send uses the values just read.
                        SLib.TDSmptClient.SMTPHost = emailSupplierSMTP;
                        SLib.TDSmptClient.SMTPPort = emailSupplierSMTPPort;
                        SLib.TDSmptClient.Login = emailSupplierLogin;
                        SLib.TDSmptClient.Password = emailSupplierPassword;
                        SLib.TDSmptClient.EnableSSL = emailSupplierUseSSL;

                        if (!SLib.TDSmptClient.SendMail(senderEmail, "Northwind Chauffeur Service", new string[] { email }, null, mailSubject, ReadableEmail, true, Encoding.Default))
                        {
                            // A failed send is reported as 401 with a message rather than as an
                            // internal error.
                            return Request.CreateResponse(HttpStatusCode.Unauthorized, "Could not send email.");
                        }
                        else
                        {
                            #region Logging
                            if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                            {
                                m_Log.DebugFormat("<== GetRequests result for ForgotClientPassword: {0}", JsonConvert.SerializeObject(clientEmail.ClientId, Formatting.Indented), false);
                            }
                            #endregion Logging
                            // On success the response body is the verified client id.
                            return Request.CreateResponse(HttpStatusCode.OK, clientEmail.ClientId);
                        }
                    }

                }
                else
                {
                    // Unverified emails get status 203 with a message instead of an error status.
                    return Request.CreateResponse(HttpStatusCode.NonAuthoritativeInformation, "Invalid email address.");
                }
            }
            catch (Exception exc)
            {
                #region Logging

                // Failures are logged only when error logging and read-request logging are both
                // enabled.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not execute forgot client password", exc, false);
                }
                #endregion Logging

                return InternalError("Could not execute forgot client password", exc);
            }
        }
    }
}
