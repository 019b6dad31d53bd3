/*
 * Accepts a POST naming booking ids and an api key, checks the body, and returns the bookings the
 * data provider finds for those ids in a 200 reply. Post rejects a missing body, a null id list,
 * and a null or empty api key, in that order, then awaits BookingsByBookingIds for the lookup.
 * Failures from the lookup are logged and mapped to a 500 reply, with a fixed body when the
 * provider's message reports a bad api key.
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
using JalneNia.MessageClasses;
using CompressContentAttribute = JalneNia.CustomerBookingAPI.Filters.CompressContentAttribute;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class BookingsByBookingIdsController : BaseController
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
                // Only a null list is refused here; an empty list still goes on to the lookup.
                if (booking.BookingIds == null)
                {
                    return InvalidParameterValue("Invalid or empty booking ids.");
                }
                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }


                return await BookingsByBookingIds(booking);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> BookingsByBookingIds(BookingBodyModel booking)
        {
            // Settings and the first debug line sit outside the inner try, so an exception there
            // reaches the catch in Post instead.
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("BookingsByBookingIds");
            }

            try
            {
                var bookings = await DataProvider.BookingsByBookingIds(booking.BookingIds, booking.BookingApiKey);

                // The full result is serialized for the log only when debug logging and both the
                // read-request and detailed settings are on.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for bookings by bookingIds: {0}",
                        JsonConvert.SerializeObject(bookings, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, bookings);
            }
            catch (Exception ex)
            {
                // Errors are logged only when read-request logging is on, but the reply below is
                // sent either way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get bookings by bookingIds.", ex);
                // The api key case is found by text in the exception message, and the match is
                // case-sensitive, so a message with other casing falls through to the general
                // error reply.
                if (ex.Message.Contains("Invalid API key."))
                {
                    var errResp = new
                    {
                        Error = "Could not get bookings by bookingIds.",
                        ExceptionError = "Invalid API Key."
                    };
                    // Returns 500 with a body holding an Error text and an ExceptionError field,
                    // in place of the general error reply.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, errResp);
                }
                return InternalError("Could not get bookings by bookingIds.", ex);
            }
        }
    }
}
