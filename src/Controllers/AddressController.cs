/*
 * Accepts a posted address body and rejects it when the body or its BookingApiKey is missing.
 * Otherwise it passes the body to DataProvider.UpdateAddress and answers 200 with only the saved
 * AddressId. Post does the validation, and UpdateAddress does the logging, the data call and the
 * error response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class AddressController : BaseController
    {
        /// <summary>
        /// One logger per controller type, resolved once from the declaring type and shared by
        /// every request.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #region Post

        /// <summary>
        /// It adds or updates the given address
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] AddressBodyModel addressBody)
        {
            try
            {
                if (addressBody == null)
                {
                    return InvalidParameterValue("Invalid or empty UpdateAddress");
                }
                // A key that is null or has zero length is rejected before any logging or data
                // access happens.
                if (addressBody.BookingApiKey == null || addressBody.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }


                return await UpdateAddress(addressBody);
            }
            catch (Exception ex)
            {
                // Catches anything thrown by the checks above that escapes, since UpdateAddress
                // has its own catch.
                return this.InternalError(null, ex);
            }
        }
        #endregion

        #region UpdateAddress
        /// <summary>
        /// Adds/Updates the given address to/from database
        /// </summary>
        /// <param name="address">A AddressBodyModel object</param>
        /// <returns>Returns if Address added/updated successfully</returns>
        private async Task<HttpResponseMessage> UpdateAddress(AddressBodyModel address)
        {
            try
            {
                m_Log.DebugFormat("Update Address... {0}", this.GetUserAgent());
                var settings = Settings.Instance;
                // The whole body is serialized only when debug logging, LogSaveRequests and
                // LogDetailed are all on, so the JSON cost is skipped otherwise.
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("Update address: {0}", JsonConvert.SerializeObject(address, Formatting.Indented));
                }

                var savedAddress = await DataProvider.UpdateAddress(address);
                // The response carries only the AddressId of the record that DataProvider returns,
                // not the whole address.
                return this.Request.CreateResponse(HttpStatusCode.OK, savedAddress.AddressId);
            }
            catch (Exception ex)
            {
                return InternalError("Could not update address", ex);
            }
            finally
            {
                // Runs whether the update succeeded or failed, so this line marks the end of the
                // attempt rather than a success.
                m_Log.Debug("... Address updated");
            }
        }
        #endregion
    }
}
