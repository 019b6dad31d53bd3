/*
 * Exposes a POST endpoint that returns the toll charge for a route as a decimal. Post rejects a
 * missing body, a null point list or a vehicle type id below 1, then hands off to GetTollCharges.
 * That method looks up the vehicle type and the stored toll API URL and key, and passes them with
 * the booking points to Utils.GetTollChargeByBookingPointsV8. It answers 200 with the amount. Any
 * exception in either method becomes an InternalError response.
 */
namespace JalneNia.CustomerBookingAPI.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Web.Http;

    using Models;
    using SLib.Logger;

    using JalneNia.CommonClasses;
    using JalneNia.CustomerBookingAPI.Filters;

    using Newtonsoft.Json;
    using System.Collections.Generic;

    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class TollChargesController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] TollChargesModel tollChargesModel)
        {
            try
            {
                if (tollChargesModel == null)
                {
                    return this.InvalidParameterValue("Invalid or empty tollChargesModel");
                }
                // A null point list is rejected here, but an empty list gets past these checks.
                if (tollChargesModel.TollBookingPointList == null)
                {
                    return this.InvalidParameterValue("Invalid or empty tollBookingPointList");
                }
                // Ids of 0 or below are rejected before any data is read. Whether a positive id
                // exists is only checked later, against the vehicle type list.
                if (tollChargesModel.VehicleTypeId < 1)
                {
                    return this.InvalidParameterValue("Invalid or empty VehicleTypeId");
                }

                return await this.GetTollCharges(tollChargesModel);
            }
            catch (Exception ex)
            {
                // Catches whatever GetTollCharges lets through and passes no message of its own.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetTollCharges(TollChargesModel tollChargesModel)
        {
            m_Log.DebugFormat("Getting toll charges ... {0}", this.GetUserAgent());

            try
            {
                List<ParametersModel> parametersModelList = new List<ParametersModel>();
                parametersModelList = await BaseController.DataProvider.GetParameters().ConfigureAwait(false);

                List<VehicleTypeModel> vehicleTypeList = new List<VehicleTypeModel>();
                vehicleTypeList = await BaseController.DataProvider.GetVehicleTypeForTCList().ConfigureAwait(false);
                // Find returns the first entry with a matching id, or null. Null is turned into an
                // invalid-parameter reply rather than an error.
                var vehicleType = vehicleTypeList.Find(vt=> vt.Id == tollChargesModel.VehicleTypeId);
                if(vehicleType == null)
                    return InvalidParameterValue("Vehicle type id not found.");

                // A vehicle type with no toll group falls back to "taxi".
                var vehicleTypeGroup = vehicleType.TollVehicleType ?? "taxi";

                // Names are upper-cased before comparing, so a stored name in any letter case
                // matches. If no parameter matches, Find returns null and reading Value throws.
                // That exception ends up in the catch below as "Could not get toll charges."
                string url = parametersModelList.Find(o => o.Name.ToUpper() == "HEREMAP.TOLLAPI").Value;
                string apiKey = parametersModelList.Find(o => o.Name.ToUpper() == "HEREMAP.APIKEY").Value;

                // The call is not awaited, so the toll lookup runs synchronously inside this async
                // method.
                decimal tollCharge = Utils.GetTollChargeByBookingPointsV8(tollChargesModel.TollBookingPointList, vehicleTypeGroup, url, apiKey);                

                var settings = Settings.Instance;
                // The request body is only serialized when debug logging and both settings flags
                // are on. Because this comes after the toll lookup, a request whose lookup failed
                // is never logged here.
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat(" Get toll charges {0}", JsonConvert.SerializeObject(tollChargesModel, Formatting.Indented));
                }

                return this.Request.CreateResponse(HttpStatusCode.OK, tollCharge);
            }
            catch (Exception ex)
            {
                return InternalError("Could not get toll charges.", ex);
            }
            finally
            {
                // Runs on success, on the early vehicle-type return and on failure alike.
                m_Log.Debug("... getting toll charges");
            }
        }
    }
}
