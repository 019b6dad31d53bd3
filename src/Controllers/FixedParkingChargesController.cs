/*
 * Exposes an HTTPS-only, authorized POST endpoint that returns the fixed parking charges for a
 * client, locality and vehicle type. Post rejects a missing body or any identifier below 1 with an
 * invalid-parameter response, then hands the model to FixedParkingCharge. That method asks
 * DataProvider for the charges and wraps the returned model in a 200 response. Debug logging is
 * gated by the shared Settings flags, and failures in either method become internal-error
 * responses.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;

using SLib.Logger;

using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Filters;
using Newtonsoft.Json;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// FixedParkingChargesController class used to get client fixed parking charges
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class FixedParkingChargesController : BaseController
    {
        #region Logging

        /// <summary>
        /// One logger shared by all instances, resolved from the declaring type so log entries are
        /// tagged with this controller.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Logging

        /// <summary>
        /// This method is used to get fixed parking charges based on the ClientId, LocalityId and VehicleTypeId
        /// </summary>
        /// <param name="fixedParkingCharges"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] FixedParkingChargesModel fixedParkingCharges)
        {
            // Any exception thrown during validation or while awaiting the lookup is turned into
            // an internal-error response rather than escaping the action.
            try
            {
                if (fixedParkingCharges == null)
                {
                    return InvalidParameterValue("Invalid or empty fixedParkingCharges.");
                }

                // The three identifiers are checked in this order, so when several are invalid
                // only the first failing one is named in the message. Zero and negative values are
                // all rejected.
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
                // Only reached once the body and all three identifiers have passed validation.
                return await FixedParkingCharge(fixedParkingCharges);
            }
            catch (Exception exc)
            {
                return InternalError(ex: exc);
            }
        }

        /// <summary>
        /// This method is used to get fixed parking charges by ClinetId, LocalityId, Vehicle Type id
        /// </summary>
        /// <param name="fixedParkingCharges"></param>
        /// <returns></returns>
        private async Task<HttpResponseMessage> FixedParkingCharge(FixedParkingChargesModel fixedParkingCharges)
        {
            #region Logging

            // Settings is read through its singleton instance, so the logging flags here are the
            // same ones every request sees.
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("FixedParkingCharges");
            }

            #endregion Logging

            try
            {
                // The request model goes to the data layer as is, and a populated model of the
                // same type comes back. That returned model becomes the response body.
                FixedParkingChargesModel model = await DataProvider.FixedParkingCharges(fixedParkingCharges);

                #region Logging
                // The indented serialization of the full result is only built when debug logging,
                // read-request logging and detailed logging are all on.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for fixed parking charges: {0}", JsonConvert.SerializeObject(model, Formatting.Indented), false);
                }
                #endregion Logging
                return Request.CreateResponse(HttpStatusCode.OK, model);
            }
            catch (Exception exc)
            {
                // Lookup failures are reported with a specific message, while the caller's catch
                // only covers exceptions thrown outside this block.
                return InternalError("Could not get fixed parking charges.", exc);
            }
        }
    }
}
