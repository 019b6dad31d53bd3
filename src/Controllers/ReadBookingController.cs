/*
 * Reads one booking, identified by Id or BookingNumber and authorized by BookingApiKey, and
 * returns it as a 200 response. Post validates the body in order (present, at least one
 * identifier, non-empty key) and only then calls GetBooking. GetBooking passes the three values to
 * DataProvider.GetBooking. Data-layer failures naming an invalid API key get a fixed 500 body;
 * others go through InternalError.
 */
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class ReadBookingController : BaseController
    {
        #region private variables

        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region public methods
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody]BookingBodyModel booking)
        {
            try
            {
                if (booking == null)
                {
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                }

                // Either identifier is enough and both may be sent; an empty BookingNumber string
                // is not null, so it passes this check.
                if (!booking.Id.HasValue && booking.BookingNumber == null )
                {
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                }

                // The key is checked after the identifiers, so a body missing both identifiers
                // gets the BookingInformation message even if the key is also empty.
                if (booking.BookingApiKey == null || booking.BookingApiKey.Length == 0 )
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await GetBooking(booking);
            }
            catch (System.Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        #endregion

        #region private and protected methods
        private async Task<HttpResponseMessage> GetBooking(BookingBodyModel booking)
        {
            var settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetBooking");
            }

            HttpResponseMessage responseMessage;
            try
            {
                // Id is passed as a nullable value, so the data provider receives null when only
                // BookingNumber was given.
                var result = await DataProvider.GetBooking(booking.Id, booking.BookingNumber, booking.BookingApiKey);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for booking: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);
                }

                responseMessage = Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (System.Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get booking", ex);
                }

                // Because this matches on message text, only exceptions whose message contains
                // this exact phrase get the API-key response.
                if (ex.Message.Contains("Invalid API key."))
                {
                    responseMessage = Request.CreateResponse(HttpStatusCode.InternalServerError, new { message = "Could not get booking.", detail = "Invalid API Key." });
                }
                else
                {
                    responseMessage = InternalError("Could not get booking", ex);
                }
                
            }
            return responseMessage;
        }

        #endregion
    }
}
