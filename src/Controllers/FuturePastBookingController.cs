/*
 * Returns a user's bookings for the given booking dates, a booking count and a page number, looked
 * up through DataProvider with the caller's API key on an authorized controller. Post refuses a
 * null body, empty BookingDates, a NoOfBookings of zero or an empty key; GetFuturePastBooking then
 * defaults Page to 1, queries, and answers 200 with the list. Failures become error responses, and
 * an exception whose message contains the invalid-key text gets a fixed body in place of the
 * generic error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using SLib.Logger;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class FuturePastBookingController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody]BookingBodyModel booking)
        {
            try
            {
                if (booking == null)
                {
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                }

                // A null array and a zero-length array are both refused; the contents of
                // BookingDates are not checked here.
                if (booking.BookingDates == null || booking.BookingDates.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty BookingDates");
                }

                // Only zero is refused; a negative count passes through to the lookup.
                if (booking.NoOfBookings == 0)
                {
                    return InvalidParameterValue("Invalid No. of bookings");
                }
                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }
                return await GetFuturePastBooking(booking);
            }
            catch (Exception ex)
            {
                // Catches failures in validation and in the Settings.Instance read, which sits
                // outside GetFuturePastBooking's own try.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetFuturePastBooking(BookingBodyModel booking)
        {
            Settings settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetFuturePastBooking");
            }

            try
            {
                // A Page of zero, which is what a missing numeric field gets, is treated as the
                // first page; the model is changed in place before it is passed on.
                if (booking.Page == 0)
                {
                    booking.Page = 1;
                }


                // UserId is passed along without any check in this controller.
                List<BookingModel> result = await DataProvider.GetFuturePastBooking(booking.BookingDates, booking.UserId, booking.NoOfBookings, booking.Page, booking.BookingApiKey);                
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for future past booking: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get future past booking.", ex);
                }
                // As in BookingByDateController, the exception text must contain "Invalid API
                // key." exactly, or the generic InternalError path is used.
                if (ex.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { result = "Could not get future past booking.", error = "Invalid API Key." });
                }
                else
                {
                    return InternalError("Could not get future past booking.", ex);
                }
            }
        }
    }
}
