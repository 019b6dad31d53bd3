/*
 * Accepts a POST with a booking body and returns the airline bookings the data provider finds for
 * its date, address type, flight number, surname and crew id, limited by the booking API key. Post
 * rejects a missing body or an empty key before any lookup. AirlineBookings then makes the
 * provider call, can log the result, and maps failures to error responses. Every response passes
 * through the HTTPS and compression filters declared on the class.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.DataProvider;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [CompressContent]
    public class AirlineBookingsController : BaseController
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

                // An empty string is rejected the same as null, but a key made of whitespace
                // passes and is left for the data provider to judge.
                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await AirlineBookings(booking);
            }
            catch (Exception e)
            {
                return InternalError(ex: e);
            }
        }

        private async Task<HttpResponseMessage> AirlineBookings(BookingBodyModel booking)
        {
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetAirlineBookings");
            }

            try
            {
                var result = await DataProvider.GetAirlineBookings(booking.Date, booking.AddressType, booking.FlightNumber, booking.Surname, booking.CrewId, booking.BookingApiKey);
                // The indented JSON of the whole result is built only when detailed logging is
                // also on, so it is not serialized on every request otherwise.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for Airline Bookings: {0}", JsonConvert.SerializeObject(result, Formatting.Indented));
                }

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception e)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get Airline Bookings", e);
                }
                // An invalid key is detected by matching the exception message text, and it still
                // answers with status 500 but sends a fixed detail instead of the exception's. If
                // the provider's wording differs, the request falls through to the generic error.
                if (e.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { error = "Could not get Airline Bookings.", Details = "Invalid API Key." });
                }
                return InternalError("Could not get Airline Bookings.", e);
            }
        }
    }
}
