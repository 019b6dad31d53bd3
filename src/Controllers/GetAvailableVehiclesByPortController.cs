/*
 * Answers a POST with the vehicles that can serve a port request, built from two data provider
 * queries: the available vehicles and their next bookings. Post rejects a null body and hands off
 * to the private worker. The worker pairs each vehicle with the first next booking whose
 * RefVehicle equals its VehicleId, then keeps or drops the vehicle by comparing that booking's
 * pickup time with its port time. The filtered list is returned with status OK, and any failure
 * becomes an InternalError response.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

#endregion

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Fetches the available vehicles for a port.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetAvailableVehiclesByPortController : BaseController
    {
        // Declare the m_Log field
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Post handler with the port body model posted in the body of the request.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] PortBodyModel portBodyModel)
        {
            // Any exception that escapes the worker's own handling is turned into an InternalError
            // with no message.
            try
            {
                if (portBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty portBodyModel");
                }

                return await GetAvailableVehiclesByPort(portBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetAvailableVehiclesByPort(PortBodyModel portBodyModel)
        {
            // Settings.Instance is fetched once, and its LogReadRequests and LogDetailed flags
            // gate every log call in this method.
            Settings current = Settings.Instance;
            if (m_Log.IsDebugEnabled && current.LogReadRequests)
            {
                m_Log.DebugFormat("GetAvailableVehiclesByPort");
            }

            try
            {
                var vehicles = await DataProvider.GetAvailableVehicles(portBodyModel);

                // A null booking result is replaced by an empty list so the per-vehicle lookup
                // never runs against null; with no bookings, every vehicle is kept unchanged.
                var nextBookings = await DataProvider.GetNextBookings(portBodyModel) ?? new List<NextBooking>();

                var list = new List<AvailableVehiclesByPort>();
                // A null or empty vehicle list skips the loop, and the OK response then carries an
                // empty list.
                if (vehicles?.Count > 0)
                {
                    foreach (AvailableVehiclesByPort vehicle in vehicles)
                    {
                        // If several bookings share the same RefVehicle, only the first one in
                        // provider order is considered.
                        NextBooking nextBooking = nextBookings.FirstOrDefault(o => o.RefVehicle == vehicle.VehicleId);
                        // A vehicle with no next booking is kept with no NextBooking attached,
                        // while a booking whose PortDateTime is null matches neither time branch
                        // below, so that vehicle is left out.
                        if (nextBooking == null)
                        {
                            list.Add(vehicle);
                        }
                        else if (nextBooking.PortDateTime != null &&
                                 nextBooking.PickupTime >= nextBooking.PortDateTime.Value.AddMinutes(60))
                        {
                            //If vehicle has another booking and its pickup time is at least 60 minutes after the port time, the vehicle is available
                            vehicle.NextBooking = nextBooking;
                            list.Add(vehicle);
                        }
                        else if (nextBooking.PortDateTime != null &&
                                 nextBooking.PickupTime < nextBooking.PortDateTime.Value.AddMinutes(60))
                        {
                            // Reached when pickup is under 60 minutes after port time, e.g. port
                            // 10:00 and pickup 10:30; exactly 60 minutes, such as pickup 11:00,
                            // falls in the branch above. Here the vehicle is kept, with its
                            // booking attached, only when ClientSensitivityLevel equals 3;
                            // otherwise it is dropped.
                            if (nextBooking.ClientSensitivityLevel == 3)
                            {
                                vehicle.NextBooking = nextBooking;
                                list.Add(vehicle);
                            }
                        }
                    }
                }

                if (m_Log.IsDebugEnabled && current.LogReadRequests && current.LogDetailed)
                {
                    // The whole list is serialized to indented JSON only when debug level,
                    // LogReadRequests and LogDetailed are all on.
                    m_Log.DebugFormat("<== Get available vehicles by port. {0}", JsonConvert.SerializeObject(list, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, list);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && current.LogReadRequests)
                {
                    m_Log.Error("Could not get available vehicles by port.", ex);
                }

                // Failures in either data call or in the filtering are logged when enabled and
                // reported with this fixed message.
                return InternalError("Could not get available vehicles by port.", ex);
            }
        }
    }
}
