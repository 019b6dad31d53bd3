/*
 * Returns a user's stored profile for an authenticated POST that carries a UserProfileModel; only
 * its UserId is read. Post rejects a null body or an empty UserId. GetProfile asks the shared
 * DataProvider.GetProfile for that id and returns the result with status 200.
 */
using Newtonsoft.Json;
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
    /// UserProfile controller class.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class UserProfileController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// UserProfile operation.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] UserProfileModel userProfile)
        {
            try
            {
                // string.IsNullOrEmpty rejects null and "", but an id made only of spaces still
                // reaches the provider.
                if (userProfile == null || string.IsNullOrEmpty(userProfile.UserId))
                {
                    return InvalidParameterValue("Invalid or empty Profile");
                }

                return await GetProfile(userProfile);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetProfile(UserProfileModel userProfile)
        {
            try
            {
                m_Log.DebugFormat("Get Profile... {0}", GetUserAgent());
                Settings currentSettings = Settings.Instance;

                // Every other field of the posted model is ignored, because the lookup uses UserId
                // alone.
                UserProfileModel userData = await BaseController.DataProvider.GetProfile(userProfile.UserId);

                if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests && currentSettings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for Quote: {0}",
                     JsonConvert.SerializeObject(userData, Formatting.Indented));

                // Whatever the provider returns is sent with 200, so a null result goes out as a
                // 200 rather than as an error.
                return Request.CreateResponse(HttpStatusCode.OK, userData);

            }
            catch (Exception ex)
            {
                return InternalError("Could not get profile", ex);
            }
        }
    }
}
