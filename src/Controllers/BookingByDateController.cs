/*
 * Returns the bookings between two dates for a user, looked up through DataProvider with the
 * caller's booking API key, on a controller that carries the ForceHttps, Authorize and
 * CompressContent filters. Post refuses a null body or an empty key before any lookup, then hands
 * off to BookingByDate, which logs when read-request logging is on, queries, and answers 200 with
 * the list. Exceptions become error responses, and one whose message contains the invalid-key text
 * gets a fixed body instead of the generic one.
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
    public class BookingByDateController : BaseController
    {
        /// <summary>
        /// One logger per class, keyed on the declaring type found by reflection when the static
        /// field is initialized.
        /// </summary>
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

                // A null or zero-length key is refused here so the lookup never runs without one;
                // a whitespace-only key still passes.
                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await BookingByDate(booking);
            }
            catch (Exception ex)
            {
                // BookingByDate has its own catch, but its Settings.Instance read sits outside
                // that try, so a failure there, or in validation, ends up here.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> BookingByDate(BookingBodyModel booking)
        {
            Settings settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("BookingByDate");
            }

            try
            {
                List<BookingModel> result = await DataProvider.BookingByDate(booking.FromDate, booking.ToDate, booking.UserId, booking.BookingApiKey);
                // Serializing the whole result with indentation happens only when debug,
                // read-request and detailed logging are all on.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for booking by date: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                // Errors are logged only when read-request logging is also on; with it off, the
                // failure reaches the caller without being logged here.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get booking by date.", ex);
                }
                // The invalid-key case is picked by matching the exception message, so the text
                // must contain "Invalid API key." exactly, including case, or the generic
                // InternalError path is taken.
                if (ex.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { result = "Could not get booking by date.", error = "Invalid API Key." });
                }
                else
                { 
                    return InternalError("Could not get booking by date.", ex);
                }
            }
        }
    }
}
