/*
 * Serves a POST that lists the dispatched bookings for a vehicle at a port. Post checks the body,
 * PortId, VehicleCode and BookingApiKey in that order and answers the first failure through
 * InvalidParameterValue. Only a body that passes all four checks reaches BookingsByVehicleCode.
 * That method asks DataProvider for the bookings, logs them when the shared Settings flags allow,
 * and returns them with 200. Lookup failures become a 500 response.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

using SLib.Logger;
using System.Reflection;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI;
using Newtonsoft.Json;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Returns list of Bookings base on Vehicle code
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetDispatchedBookingByVehicleController : BaseController
    {
        /// <summary>
        /// One logger serves every request to this controller. Its name comes from the declaring
        /// type, read through reflection.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingsByVehicleCodeBodyModel bookingsByVehicleCodeInput)
        {
            try
            {

                if (bookingsByVehicleCodeInput == null)
                {
                    return InvalidParameterValue("Invalid or empty bookingsByVehicleCodeInput");

                }
                // Zero and negative ids are both rejected, so a PortId of 0 or -1 stops here.
                if (bookingsByVehicleCodeInput.PortId <= 0)
                {
                    return InvalidParameterValue("Invalid or empty PortId");
                }
                // Only null is rejected here, so an empty VehicleCode string still goes on to the
                // lookup.
                if (bookingsByVehicleCodeInput.VehicleCode == null)
                {
                    return InvalidParameterValue("Invalid or empty VehicleCode");
                }

                if (string.IsNullOrEmpty(bookingsByVehicleCodeInput.BookingApiKey))
                {
                    return InvalidParameterValue("Invalid or empty BookingApiKey.");
                }

                return await BookingsByVehicleCode(bookingsByVehicleCodeInput);
            }
            catch (Exception ex)
            {
                // Post's own catch passes no message to InternalError. The helper's catch below
                // supplies its own text.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> BookingsByVehicleCode(BookingsByVehicleCodeBodyModel bookingsByVehicleCodeInput)
        {
            Settings gs = Settings.Instance;

            if (m_Log.IsDebugEnabled && gs.LogReadRequests)
            {
                m_Log.DebugFormat("BookingsByVehicleCode");
            }

            try
            {
                List<BookingModel> bookingResults = await DataProvider.DispatchedBookingsByVehicleCode(bookingsByVehicleCodeInput);

                // The indented JSON dump of the whole list is built only when debug logging,
                // LogReadRequests and LogDetailed are all on. Otherwise the serialization is
                // skipped.
                if (m_Log.IsDebugEnabled && gs.LogReadRequests)
                {
                    if (gs.LogDetailed)
                    {
                        m_Log.DebugFormat("<== GetRequests result for bookings by vehicle code: {0}", JsonConvert.SerializeObject(bookingResults, Formatting.Indented), false);
                    }
                }

                return Request.CreateResponse<List<BookingModel>>(HttpStatusCode.OK, bookingResults);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && gs.LogReadRequests)
                {
                    m_Log.Error("Could not get bookings by vehicle code.", ex);
                }
                //Invalid Api Key
                if (ex.Message.Contains("Invalid API key."))
                {
                    // A failure whose message contains the text "Invalid API key." gets a fixed
                    // 500 body with message and detail fields. Every other failure goes through
                    // InternalError.
                    return Request.CreateResponse<object>(HttpStatusCode.InternalServerError, new { message = "Could not get bookings by vehicle code.", detail = "Invalid API Key." });
                }
                return InternalError("Could not get bookings by vehicle code.", ex);
            }
        }
    }
}
