/*
 * Handles an authenticated POST that updates a user's account profile from a
 * RegisterUserBodyModel. Post rejects a null body or a missing or empty BookingApiKey.
 * UpdateProfile then optionally logs the request, passes the whole model to the shared
 * DataProvider.UpdateProfile and answers 200 with "Success". Exceptions from the provider become
 * an internal error whose message begins "Update Fail".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SLib.Logger;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// UpdateProfile controller class.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class UpdateProfileController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// UpdateProfile operation.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] RegisterUserBodyModel saveAccountDetails)
        {
            try
            {
                if (saveAccountDetails == null)
                {
                    return InvalidParameterValue("Invalid or empty UpdateProfile");
                }
                // Length == 0 rejects an empty key, but a key made only of spaces still passes.
                if (saveAccountDetails.BookingApiKey == null || saveAccountDetails.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await UpdateProfile(saveAccountDetails);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateProfile(RegisterUserBodyModel saveAccountDetails)
        {
            try
            {
                m_Log.DebugFormat("Update Profile... {0}", GetUserAgent());
                Settings currentSettings = Settings.Instance;

                if (m_Log.IsDebugEnabled && currentSettings.LogSaveRequests && currentSettings.LogDetailed)
                {
                    // The model is copied into a separate JObject, so the key can be removed from
                    // the logged text without changing saveAccountDetails, which still carries
                    // BookingApiKey when it goes to the provider.
                    JObject loggedDetails = JObject.FromObject(saveAccountDetails);
                    loggedDetails.Remove("BookingApiKey");
                    m_Log.DebugFormat("Update Profile: {0}", loggedDetails.ToString(Formatting.Indented));
                }

                await BaseController.DataProvider.UpdateProfile(saveAccountDetails);

                return Request.CreateResponse(HttpStatusCode.OK, "Success");
            }
            catch (Exception ex)
            {
                return InternalError("Update Fail: Could not update profile", ex);
            }
            finally
            {
                // Logged even when the update failed, so this line marks the end of the call, not
                // success.
                m_Log.Debug("... Profile updated");
            }
        }
    }
}
