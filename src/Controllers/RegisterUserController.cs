/*
 * Registers a user through POST without requiring an authorised caller. Post requires a body, a
 * non-empty api key, a client id of at least 1 and a non-null password. RegisterUser then hashes
 * the trimmed password and hands the model to DataProvider.RegisterUser. On a non-null result it
 * sets a Submitted status and an email notice before returning the model. A null result is
 * answered with 417 Expectation Failed.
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
    [CompressContent]
    public class RegisterUserController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // POST api/<controller>
        [HttpPost]
        public async Task<HttpResponseMessage> Post(
            [FromBody]RegisterUserBodyModel registerUserBodyModel)
        {
            try
            {
                if (registerUserBodyModel == null)
                    return InvalidParameterValue("Invalid or empty Register User Information");
                if (registerUserBodyModel.BookingApiKey == null || registerUserBodyModel.BookingApiKey.Length == 0)
                    return InvalidParameterValue("Invalid or empty api key");
                // Zero or any negative id is refused.
                if (registerUserBodyModel.ClientId < 1)
                    return InvalidParameterValue("Invalid or empty client id");
                if (registerUserBodyModel.Password == null)
                    return InvalidParameterValue("Invalid or empty password");

                // do your (async) work here
                return await RegisterUser(registerUserBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> RegisterUser(
            RegisterUserBodyModel registerUserBodyModel)
        {
            // Read before the try so the catch block can also consult the logging settings.
            Settings tdSettings = Settings.Instance;

            try
            {
                // The password is blanked only for the serialized log line and restored right
                // after, so hashing below still works on the value the caller sent.
                if (m_Log.IsDebugEnabled && tdSettings.LogSaveRequests && tdSettings.LogDetailed)
                {
                    string password = registerUserBodyModel.Password;
                    registerUserBodyModel.Password = null;
                    m_Log.DebugFormat("User registration: {0}", JsonConvert.SerializeObject(registerUserBodyModel, Formatting.Indented));
                    registerUserBodyModel.Password = password;
                }

                // Uses the same trim, SHA512, salt and non-base64 options as the login endpoint,
                // so a password registered here hashes to the value login computes for it.
                string encrypted = TransCrypt.ComputeHash(registerUserBodyModel.Password.Trim(),
                    TransCrypt.HashAlgorithmEnum.SHA512, salt: "HASH_SALT_PLACEHOLDER", base64: false);

                registerUserBodyModel.Password = encrypted;

                RegisterUserModel registerUserModel =
                    await DataProvider.RegisterUser(registerUserBodyModel);

                if (registerUserModel != null)
                {
                    // The status and details are set here rather than by the provider, so every
                    // successful registration reply carries the same text.
                    registerUserModel.RegistrationStatus = "Submitted";
                    registerUserModel.Details =
                        "Please check your email for next steps in the registration process";

                    return Request.CreateResponse(HttpStatusCode.OK, registerUserModel);
                }
                else
                {
                    // CreateErrorResponse wraps the text in an error object, while a success
                    // returns the plain model.
                    return Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed, "Registration failed");
                }
            }
            catch (Exception try_ex)
            {
                if (m_Log.IsErrorEnabled && tdSettings.LogReadRequests)
                    m_Log.Error("Could not get AccountRegistration", try_ex);

                return InternalError("Could not get AccountRegistration", try_ex);
            }
            finally
            {
                // Logged on every path, so it does not signal success.
                m_Log.Debug("... Registration done");
            }
        }
    }
}
