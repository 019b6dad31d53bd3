/*
 * Returns the vehicle types for one port. GetVehicleType wraps GetVehicleTypeByPort, which fetches
 * the list for portId from DataProvider and logs according to the Settings flags. It answers 200
 * with the list, or an internal-error response when the fetch throws.
 */
using JalneNia.CommonClasses;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SLib.Logger;
using System.Reflection;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
namespace JalneNia.CustomerBookingAPI.Controllers
{
   [ForceHttps]
   [Authorize]
   [CompressContent]
   public class VehicleTypeByPortController : BaseController
   {
      public async Task<HttpResponseMessage> GetVehicleType(long portId)
      {
         // Catches only failures outside GetVehicleTypeByPort's own try block, such as reading
         // Settings.Instance or the first debug log call.
         try
         {
            return await GetVehicleTypeByPort(portId);
         }
         catch (System.Exception ex)
         {
            return InternalError(ex: ex);
         }
      }

      private async Task<HttpResponseMessage> GetVehicleTypeByPort(long portId)
      {
         var Settings = CustomerBookingAPI.Settings.Instance;
         if (m_Log.IsDebugEnabled && Settings.LogReadRequests)
         {
            m_Log.DebugFormat("GetVehicleTypeByPort");
         }
         try
         {
            // portId is passed on unchecked, so whatever list DataProvider returns for an unknown
            // or zero id is sent back with status 200.
            List<VehicleTypeByPortModel> vehicleTypes = await DataProvider.GetVehicleTypeByPortList(portId);
            if (m_Log.IsDebugEnabled && Settings.LogReadRequests && Settings.LogDetailed)
            {
               m_Log.DebugFormat("<== GetRequests result for vehicle type by port: {0}", JsonConvert.SerializeObject(vehicleTypes, Newtonsoft.Json.Formatting.Indented), false);
            }
            return Request.CreateResponse(HttpStatusCode.OK, vehicleTypes);
         }
         catch (System.Exception e)
         {
            // Error logging depends on LogReadRequests, so with that flag off a failed lookup is
            // returned but not logged.
            if (m_Log.IsErrorEnabled && Settings.LogReadRequests)
            {
               m_Log.Error("Could not get vechile types by port", e);
            }
            return InternalError("Could not get vehicle types by port ", e);
         }
      }

      /// <summary>
      /// Built in the type initializer, so the declaring type is this controller and names the
      /// logger.
      /// </summary>
      private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
   }
}
