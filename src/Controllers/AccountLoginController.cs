/*
 * Handles a POST that checks an account number and password against the data provider. Post
 * rejects a missing body, an empty api key or a null password with an invalid-parameter response,
 * then hands the body to GetAccountLogin. GetAccountLogin hashes the trimmed password with SHA512
 * and a fixed salt, writes the hash back into the same model and passes that model to
 * DataProvider.AccountLogin. A null result yields a 203 response with a message and a found login
 * is returned with 200. Exceptions become error responses, with a distinct reply when the
 * exception text names an invalid API key.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;

using Newtonsoft.Json;
using SLib.Logger;
using SLib.Security;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class AccountLoginController : BaseController
    {
        /// <summary>
        /// One logger is shared by all requests, named after the declaring type found through
        /// reflection when the type is initialised.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // POST api/AccountLogin
        public async Task<HttpResponseMessage> Post([FromBody]AccountLoginBodyModel accountLoginBodyModel)
        {
            try
            {
                if (accountLoginBodyModel == null)
                    return InvalidParameterValue("Invalid or empty AccountLogin");
                // An empty string counts the same as a missing key, but a key made only of
                // whitespace passes.
                if (accountLoginBodyModel.BookingApiKey == null ||
                    accountLoginBodyModel.BookingApiKey.Length == 0)
                    return InvalidParameterValue("Invalid or empty api key");
                // Only null is rejected here, so an empty password still reaches the hashing step.
                if (accountLoginBodyModel.Password == null)
                    return InvalidParameterValue("Invalid or empty password");

                // do your (async) work here
                return await GetAccountLogin(accountLoginBodyModel);
            }
            catch (Exception ex)
            {
                // Catches anything thrown while validating or awaiting the handler; no message is
                // given, so the response text comes from InternalError and the exception.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetAccountLogin(
            AccountLoginBodyModel accountLoginBodyModel)
        {

            Settings tdSettings = Settings.Instance;

            if (m_Log.IsDebugEnabled && tdSettings.LogReadRequests)
                m_Log.DebugFormat("GetAccountLogin(accountNumber:{0})",
                    accountLoginBodyModel.AccountNumber);
            try
            {
                if (m_Log.IsDebugEnabled && tdSettings.LogReadRequests)
                    m_Log.DebugFormat("GetAccountLogin");

                // The data provider receives the hash rather than the plain password, so the
                // stored value must have been made with the same trim, algorithm, salt and
                // non-base64 output; changing any of these stops existing accounts from matching.
                string encrypted = TransCrypt.ComputeHash(accountLoginBodyModel.Password.Trim(),
                TransCrypt.HashAlgorithmEnum.SHA512, salt: "HASH_SALT_PLACEHOLDER", base64: false);

                // The hash overwrites the caller's model in place, so the plain text is no longer
                // on the model after this line.
                accountLoginBodyModel.Password = encrypted;

                var accountLogin =
                    await DataProvider.AccountLogin(accountLoginBodyModel);

                // A null result means no matching account, so one message covers both a wrong
                // number and a wrong password.
                if (accountLogin == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NonAuthoritativeInformation, "Invalid account number or invalid password");
                }

                if (m_Log.IsDebugEnabled && tdSettings.LogReadRequests && tdSettings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for AccountLogin: {0}",
                        JsonConvert.SerializeObject(accountLogin, Formatting.Indented), false);

                // return the AccountLogin
                return Request.CreateResponse(
                    HttpStatusCode.OK,
                    accountLogin);
            }
            catch (Exception try_ex)
            {
                if (m_Log.IsErrorEnabled && tdSettings.LogReadRequests)
                    m_Log.Error("Could not get AccountLogin.", try_ex);

                // This is a substring test on the exception message, so the clearer reply appears
                // only while the thrown text keeps this exact wording.
                if (try_ex.Message.Contains("Invalid API key."))
                {
                   return Request.CreateResponse(HttpStatusCode.InternalServerError, new
                    {
                        Result = "Could not get AccountLogin.",
                        Error = "Invalid API Key."
                    });
                }
                return InternalError("Could not get AccountLogin", try_ex);
            }
        }      
    }
}
