/*
 * Serves authenticated HTTPS POST requests for the booking sundries that match a client, locality
 * and vehicle type. Post rejects a missing body, or any of the three ids below 1, with its own
 * message. It then hands the model to GetBookingSundry, which fetches the list from DataProvider
 * and returns it with status 200. Failures in either method become InternalError responses.
 */
using System;
using System.Collections.Generic;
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
    /// Controller interface to fetch booking sundries. 
    /// </summary>
    [Authorize] //Needed to avoid annonymous access
    [ForceHttps]
    [CompressContent]
    public class BookingSundryController : BaseController
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILogWrapper m_Log =
         LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// POST method which accepts FixedParkingChargesModel and returns IList(BookingSundryModel)
        /// </summary>
        /// <param name="fixedParkingCharges"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] FixedParkingChargesModel fixedParkingCharges)
        {
            try
            {
                // The checks run in order and the first failing one decides the message, so a body
                // with ClientId 0 and LocalityId 0 is reported only for ClientId.
                if(fixedParkingCharges == null)
                {
                    return InvalidParameterValue("Invalid or empty fixedParkingCharges.");
                }
                if (fixedParkingCharges.ClientId < 1)
                {
                    return InvalidParameterValue("Invalid or empty ClientId.");
                }
                if (fixedParkingCharges.LocalityId < 1)
                {
                    return InvalidParameterValue("Invalid or empty LocalityId.");
                }
                if (fixedParkingCharges.VehicleTypeId < 1)
                {
                    return InvalidParameterValue("Invalid or empty VehicleTypeId.");
                }
                return await GetBookingSundry(fixedParkingCharges);
            }
            catch (Exception ex)
            {
                // Catches anything thrown before GetBookingSundry's own try, such as during
                // validation or while reading Settings.Instance, and passes no message of its own.
                return InternalError(null, ex);
            }
        }
        private async Task<HttpResponseMessage> GetBookingSundry(FixedParkingChargesModel fixedParkingCharges)
        {
            var settings = Settings.Instance;
            // Request logging is gated twice: the debug level must be on and the LogReadRequests
            // setting must be set.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests ) 
            {
                m_Log.DebugFormat("GetBookingSundry");
            }
            try
            {

                IList<BookingSundryModel> result =
                    await DataProvider.GetBookingSundriesList(fixedParkingCharges);
                // LogDetailed adds a third gate, so the indented JSON dump of the whole list is
                // built only when all three flags hold.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for booking sundry: {0}", JsonConvert.SerializeObject(result,
                        Formatting.Indented));
                }
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                // The error is logged only under LogReadRequests, but InternalError is returned
                // whatever the flags.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get booking sundry", ex);
                }
               return InternalError("Could not get booking sundry", ex);
            }

        }
    }
}
