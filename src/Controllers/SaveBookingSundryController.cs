/*
 * Saves the sundries of one booking for an authenticated client over HTTPS. Post requires a body,
 * a BookingId of at least 1 and a non-null BookingSundryList. It then passes the model to
 * SaveBookingSundry, which awaits DataProvider.SaveBookingSundry and replies with status 200 and a
 * fixed success text. Any exception becomes an InternalError response, with a message when it
 * arises during the save and without one when it arises earlier.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Controller interface to save booking sundries. 
    /// </summary>
    [Authorize] //Needed to avoid annonymous access
    [ForceHttps]
    [CompressContent]
    public class SaveBookingSundryController : BaseController
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILogWrapper m_Log =
         LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// POST method which accepts SaveBookingSundryModel and saves the booking sundries
        /// </summary>
        /// <param name="bookingSundry"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] SaveBookingSundryModel bookingSundry)
        {
            try
            {
                if (bookingSundry == null)
                {
                    return InvalidParameterValue("Invalid or empty bookingSundry.");
                }
                if (bookingSundry.BookingId < 1)
                {
                    return InvalidParameterValue("Invalid or empty BookingId.");
                }
                // Only null is refused; an empty list passes and is handed to the save as it is.
                if (bookingSundry.BookingSundryList == null)
                {
                    return InvalidParameterValue("Invalid or empty BookingSundryList.");
                }
                return await SaveBookingSundry(bookingSundry);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }
        private async Task<HttpResponseMessage> SaveBookingSundry(SaveBookingSundryModel bookingSundry)
        {
            var settings = Settings.Instance;
            // Logging here is gated on LogReadRequests too, the same flag the read controllers
            // use.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("SaveBookingSundry");
            }
            try
            {
               await DataProvider.SaveBookingSundry(bookingSundry);
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for save booking sundry: {0}", JsonConvert.SerializeObject("",
                        Formatting.Indented));
                }
                // The response body is a fixed string rather than data from the save, so callers
                // learn only that no exception occurred.
                return Request.CreateResponse(HttpStatusCode.OK, "Saved Successfully!!");
            }
            catch (Exception ex)
            {
                // This catch logs nothing; the exception goes only to InternalError.
                return InternalError("Could not save booking sundry.", ex);
            }

        }
    }
}
