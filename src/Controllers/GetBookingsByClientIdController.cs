/*
 * Lists a client's bookings for a posted client id, date and API key. Post requires a positive
 * ClientId and a non-empty BookingApiKey before the private worker queries the data provider and
 * returns the list with status OK. An exception whose message contains "Invalid API key." is
 * answered with a fixed 500 body naming the key problem. All other failures go through
 * InternalError.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

#endregion

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    ///     Fetches the bookings for a client.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetBookingsByClientIdController : BaseController
    {
        // Declare the m_Log field
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
      
        /// <summary>
        ///     Post handler with the booking BodyModel.json object posted in the body of the request.
        /// </summary>
        /// <param name="booking">BookingBodyModel object</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingBodyModel booking)
        {
            try
            {
                if (booking == null)
                {
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                }

                // Zero and negative ids, e.g. 0 or -5, are rejected before any data access.
                if (booking.ClientId <= 0)
                {
                    return InvalidParameterValue("Invalid or empty client id.");
                }

                // An empty key string is treated the same as a missing one.
                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await GetBookingsByClientId(booking);
            }
            catch (Exception ex)
            {
                // Anything escaping the worker ends in an InternalError with no message.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetBookingsByClientId(BookingBodyModel booking)
        {
            Settings current = Settings.Instance;
            if (m_Log.IsDebugEnabled && current.LogReadRequests)
            {
                m_Log.DebugFormat("GetBookingsByClientId");
            }

            try
            {
                // Only ClientId, Date and BookingApiKey are passed on; Date is not validated here,
                // so its handling rests with the provider.
                List<BookingModel> result = await DataProvider.GetBookingsByClientId(booking.ClientId, booking.Date, booking.BookingApiKey);

                if (m_Log.IsDebugEnabled && current.LogReadRequests && current.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for GetBookingsByClientId: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && current.LogReadRequests)
                {
                    m_Log.Error("Could not get bookings by client id.", ex);
                }

                // Error occurred, return 500
                if (ex.Message.Contains("Invalid API key."))
                {
                    // The match is an ordinal, case-sensitive Contains on the exception message,
                    // so the provider's text must include "Invalid API key." exactly. The response
                    // is still a 500, but the original exception is replaced by a fixed
                    // inner_exception text.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new {error_message = "Could not get bookings by client id.", inner_exception = "Invalid API Key."});
                }

                // Every other failure uses the common InternalError path with the exception
                // attached.
                return InternalError("Could not get bookings by client id.", ex);
            }
        }
    }
}
