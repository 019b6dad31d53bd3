/*
 * Registers an app through POST, and unlike the login controller this class carries no Authorize
 * attribute. Post checks the body and the api key. RegisterApp hashes the trimmed password with
 * SHA512 and a fixed salt, stores the hash on the model and passes it to
 * DataProvider.RegisterAppDetails. Whatever model the provider returns is sent back with 200.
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
    public class RegisterAppController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // POST api/<controller>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody]RegisterAppBodyModel registerAppModel)
        {
            try
            {
                if (registerAppModel == null)
                    return InvalidParameterValue("Invalid or empty registerAppModel");
                if (registerAppModel.BookingApiKey == null ||
                    registerAppModel.BookingApiKey.Length == 0)
                    return InvalidParameterValue("Invalid or empty api key");

                // do your (async) work here
                return await RegisterApp(registerAppModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> RegisterApp(
            RegisterAppBodyModel registerAppModel)
        {
            try
            {

                m_Log.DebugFormat("Registering app ... {0}", GetUserAgent(null));
                Settings tdSettings = Settings.Instance;
                // When detailed save logging is on, the password is cleared just for serialization
                // and put back afterwards, so the log line lacks it while the hash step below
                // still sees the original.
                if (m_Log.IsDebugEnabled && tdSettings.LogSaveRequests && tdSettings.LogDetailed)
                {
                    string password = registerAppModel.Password;
                    registerAppModel.Password = null;
                    m_Log.DebugFormat("Register app {0}", JsonConvert.SerializeObject(registerAppModel, Formatting.Indented));
                    registerAppModel.Password = password;
                }

                // Post does not null-check Password, so a missing password throws here and becomes
                // an internal error. The trim, algorithm, salt and output options match
                // AccountLoginController, so the same password hashes to the same value in both.
                string encrypted = TransCrypt.ComputeHash(registerAppModel.Password.Trim(),
                    TransCrypt.HashAlgorithmEnum.SHA512, salt: "HASH_SALT_PLACEHOLDER", base64: false);

                registerAppModel.Password = encrypted;

                RegisterAppModel registerAppReturnModel = 
                    await DataProvider.RegisterAppDetails(registerAppModel);

                return Request.CreateResponse(
                    HttpStatusCode.OK,
                    registerAppReturnModel);
            }
            catch (Exception try_ex)
            {
                return InternalError("Could not Register app", try_ex);
            }
            finally
            {
                // Logged even when registration failed.
                m_Log.Debug("... App registered");
            }
        }
    }
}
