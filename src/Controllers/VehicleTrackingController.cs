/*
 * Returns a vehicle's current tracking data for a booking in two steps.
 * DataProvider.GetVehicleTrackerId maps the posted booking to a tracker id, then the external
 * tracker service is queried for that id. The tracker request uses Basic authentication built from
 * the configured username and password, and asks for JSON. A missing tracker id and a failed
 * tracker response are both answered with status 200 and a plain message string, and a success
 * returns a VehicleTrackingModel. Callers therefore have to tell the outcomes apart by the body,
 * not by the status code. Exceptions are logged when enabled and mapped to 500 responses.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using System.Text;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [CompressContent]
    [Authorize]
    public class VehicleTrackingController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // POST: api/VehicleTracking - GetVehicleCoordinate
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] VehicleTrackingBodyModel vehicleTrackingBodyModel)
        {
            try
            {
                if (vehicleTrackingBodyModel == null)
                {
                    return InvalidParameterValue("Invalid vehicle tracking");
                }

                // Only null is rejected here, so an empty booking number still goes on to the
                // tracker id lookup.
                if (vehicleTrackingBodyModel.BookingNumber == null)
                {
                    return InvalidParameterValue("Please provide booking number to track vehicle.");
                }
                return await GetVehicleCoordinate(vehicleTrackingBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetVehicleCoordinate(VehicleTrackingBodyModel vehicleTrackingBodyModel)
        {
            var settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetVehicleCoordinate");
            }

            try
            {
                var trackerId = await DataProvider.GetVehicleTrackerId(vehicleTrackingBodyModel);

                // A null or empty tracker id means the booking has no tracker mapping, and no
                // external call is made.
                if (string.IsNullOrEmpty(trackerId))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, $"Couldn't get vehicle tracker Id for booking. {vehicleTrackingBodyModel.BookingNumber}");
                }

                // The request below passes an absolute URL built from the same URI, so BaseAddress
                // does not change which address is called.
                using (var httpClient = new HttpClient
                {
                    BaseAddress = new Uri(Settings.VechicleTrackerUri),
                    DefaultRequestHeaders =
                    {
                        Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
                        Authorization = new AuthenticationHeaderValue("Basic",
                            Convert.ToBase64String(Encoding.ASCII.GetBytes($"{Settings.VehicleTrackerUsername}:{Settings.VechicleTrackerPassword}")))
                    }
                })
                using (var response = httpClient.GetAsync($"{Settings.VechicleTrackerUri}{trackerId}").Result)
                {
                    // Every non-success status, whatever its cause, is reported as the trip not
                    // having started.
                    if (!response.IsSuccessStatusCode)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, $"Vehicle Trip not statrted yet.");
                    }

                    // ReadAsAsync picks a formatter from the response content type to build
                    // VehicleTrackingModel, and the Accept header above asks the service for JSON.
                    var vehicleTrackingModel = response.Content.ReadAsAsync<VehicleTrackingModel>().Result;

                    return Request.CreateResponse(HttpStatusCode.OK, vehicleTrackingModel);
                }
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not coordinate of vehicle.", ex);
                }
                // The message is matched as a substring, so only exceptions whose own Message
                // contains this text get the specific body. All others go to InternalError.
                if (ex.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { error = "Could not coordinate of vehicle.", details = "Invalid API Key." });
                }
                return InternalError($"Could not coordinate of vehicle.", ex);
            }
        }
    }
}
