/*
 * Accepts a POST with client booking criteria and an api key, and returns the matching bookings
 * from the data provider in a 200 reply. Post refuses a missing body and a null or empty api key,
 * then awaits ClientBookingByDate, which passes the whole model to the provider. The lookup logs
 * its result when detailed read logging is on and maps failures to a 500 reply, with a fixed body
 * when the exception message reports a bad api key.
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
    public class ClientBookingByDateController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] ClientBookingBodyModel booking)
        {
            try
            {
                if (booking == null)
                {
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                }

                // The api key is the only field checked here; no other field of the model is
                // checked before the lookup.
                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }


                return await ClientBookingByDate(booking);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> ClientBookingByDate(ClientBookingBodyModel req)
        {
            // Read outside the inner try, so a failure here or in the first debug line is handled
            // by the catch in Post.
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("ClientBookingByDate");
            }

            try
            {
                // The whole request model is handed over, so its other fields reach the provider
                // as sent.
                var bookings = await DataProvider.ClientBookingByDate(req);

                // The result is serialized for the log only when debug logging and both the
                // read-request and detailed settings are on.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for client booking by date: {0}",
                        JsonConvert.SerializeObject(bookings, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, bookings);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get client booking by date.", ex);

                // The bad api key case is found by exact, case-sensitive text in the exception
                // message.
                if (ex.Message.Contains("Invalid API key."))
                {
                    // Returned with status 500 as a body with a fixed Error text and an
                    // ExceptionError field.
                    var errResp = new
                    {
                        Error = "Could not get booking by date.",
                        ExceptionError = "Invalid API Key."
                    };
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, errResp);
                }
                // All other failures get the general internal error reply with this message.
                return InternalError("Could not get booking by date.", ex);
            }
        }
    }
}
