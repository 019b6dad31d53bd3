/*
 * Accepts a POST describing a port query and returns the bookings the data provider finds for it
 * in a 200 reply. Unlike the other booking lookups here, Post only checks that the body is present
 * and passes the whole model on, so no api key or other field is checked in this controller.
 * BookingsByPort makes the one provider call, logs the result when detailed read logging is on,
 * and turns failures into a 500 reply, with a fixed body when the exception message reports a bad
 * api key.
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
    public class BookingsByPortController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingsByPortBodyModel bookingsByPortInput)
        {
            try
            {
                // Only a missing body is refused, and every other field goes to the provider
                // unchecked.
                if (bookingsByPortInput == null)
                {
                    return InvalidParameterValue("Invalid or empty bookingsByPortInput");
                }

                return await BookingsByPort(bookingsByPortInput);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> BookingsByPort(BookingsByPortBodyModel bookingsByPortInput)
        {
            // Read outside the inner try, so a failure here is handled by the catch in Post.
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("BookingsByPort");
            }


            try
            {
                // The whole input model is handed over as is.
                var bookings = await DataProvider.BookingsByPort(bookingsByPortInput);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for booking by port: {0}",
                        JsonConvert.SerializeObject(bookings, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, bookings);
            }
            catch (Exception ex)
            {
                // Logging the error depends on read-request logging, but the reply is sent either
                // way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get booking by port.", ex);

                // A case-sensitive text match on the exception message picks out the bad api key
                // case.
                if (ex.Message.Contains("Invalid API key."))
                {
                    var errResp = new
                    {
                        Error = "Could not get booking by port.",
                        ExceptionError = "Invalid API Key."
                    };
                    // Status 500 with a fixed body of an Error text and an ExceptionError field.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, errResp);
                }
                // Any other failure gets the general internal error reply with this message.
                return InternalError("Could not get booking by port.", ex);
            }
        }
    }
}
