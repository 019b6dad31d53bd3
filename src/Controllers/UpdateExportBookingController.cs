/*
 * Accepts an authenticated POST whose body is a single string of booking details and hands it to
 * the shared data provider to update exported bookings. Post rejects a null body.
 * UpdateExportBooking then logs the request, calls DataProvider.UpdateExportBooking and replies
 * 200 with no content; any exception becomes an internal error.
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
    /// UpdateExportBooking controller class.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class UpdateExportBookingController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// UpdateExportBooking operation.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] string bookingDetails)
        {
            try
            {
                // Only null is rejected here; an empty string passes and reaches the provider.
                if (bookingDetails == null)
                {
                    return InvalidParameterValue("Invalid or empty UpdateExportBooking");
                }

                return await UpdateExportBooking(bookingDetails);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateExportBooking(string bookingDetails)
        {
            try
            {
                m_Log.DebugFormat("Update exported bookings... {0}", GetUserAgent());
                Settings currentSettings = Settings.Instance;

                // The string is JSON-serialized only for the log, so it appears quoted and
                // escaped, and it is written only when debug logging, LogSaveRequests and
                // LogDetailed are all on.
                if (m_Log.IsDebugEnabled && currentSettings.LogSaveRequests && currentSettings.LogDetailed) 
                    m_Log.DebugFormat("Update exported bookings: {0}", JsonConvert.SerializeObject(bookingDetails, Formatting.Indented));

                await BaseController.DataProvider.UpdateExportBooking(bookingDetails);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                return InternalError("Could not exported booking", ex);
            }
            finally
            {
                // Runs after success and after failure alike, so every call is closed in the debug
                // log.
                m_Log.Debug("... Update exported Booking");
            }
        }
    }
}
