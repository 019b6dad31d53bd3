/*
 * Accepts a POST with a client id, a set of booking status ids and an api key, and returns that
 * client's bookings as found by the data provider in a 200 reply. Post checks the body before any
 * lookup and stops at the first failure: missing body, a client id of zero or less, null status
 * ids, then a null or empty api key. BookingsByClient makes the one provider call, logs the result
 * when detailed read logging is on, and maps failures to a 500 reply, using a fixed body when the
 * exception message reports a bad api key.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Reflection;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI;
using JalneNia.DatabaseProvider;
using JalneNia.MessageClasses;
using CompressContentAttribute = JalneNia.CustomerBookingAPI.Filters.CompressContentAttribute;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class BookingsByClientController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingBodyModel booking)
        {
            try
            {
                if (booking == null)
                {
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                }

                // Zero and any negative value are refused before the lookup.
                if (booking.ClientId <= 0)
                {
                    return InvalidParameterValue("Invalid or empty client id.");
                }

                // Only null is refused; an empty set of status ids still reaches the provider.
                if (booking.BookingStatusIds == null)
                {
                    return InvalidParameterValue("Invalid or empty booking status ids.");
                }

                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }


                return await BookingsByClient(booking);
            }
            catch (Exception ex)
            {
                // Exceptions from the checks, or from the logging steps outside the inner try, end
                // up here as a general internal error.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> BookingsByClient(BookingBodyModel booking)
        {
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("BookingsByClient");
            }

            try
            {
                // The three values are passed separately, so no other field of the body is used by
                // this lookup.
                var bookings = await DataProvider.BookingsByClient(booking.ClientId, booking.BookingStatusIds, booking.BookingApiKey);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for booking by client: {0}",
                        JsonConvert.SerializeObject(bookings, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, bookings);
            }
            catch (Exception ex)
            {
                // Logging the error depends on read-request logging, but the reply is sent either
                // way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get booking by client.", ex);
                // The provider's bad-key failure is recognized by matching this exact,
                // case-sensitive text in the exception message.
                if (ex.Message.Contains("Invalid API key."))
                {
                    var errResp = new
                    {
                        Error = "Could not get booking by client.",
                        ExceptionError = "Invalid API Key."
                    };
                    // A bad api key gets status 500 with a fixed body of an Error text and an
                    // ExceptionError field.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, errResp);
                }
                return InternalError("Could not get booking by client.", ex);
            }
        }
    }
}
