/*
 * Serves vehicle lists over HTTP. Get and GetVehicleByVehicleType both lead into GetVehicle, which
 * fetches the list from DataProvider, optionally narrowed by a vehicle type string. It logs
 * according to the shared Settings flags, then answers 200 with the list, or an internal-error
 * response if the lookup throws.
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
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Filters;
namespace JalneNia.CustomerBookingAPI.Controllers
{
   [ForceHttps]
   [Authorize]
   [CompressContent]
   public class VehicleController : BaseController
   {

      public async Task<HttpResponseMessage> Get()
      {
         // This outer catch only sees failures outside GetVehicle's own try block, such as reading
         // Settings.Instance or the first debug log call.
         try
         {
            return await GetVehicle();
         }
         catch (System.Exception ex)
         {
            return InternalError(ex: ex);
         }
      }

      public async Task<HttpResponseMessage> GetVehicleByVehicleType(string vehicleType)
      {
         try
         {
            return await GetVehicle(vehicleType);
         }
         catch (System.Exception ex)
         {
            return InternalError(null, ex);
         }
      }

      private async Task<HttpResponseMessage> GetVehicle(string vehicleType = null)
      {
         var Settings = CustomerBookingAPI.Settings.Instance;
         if (m_Log.IsDebugEnabled && Settings.LogReadRequests)
         {
            m_Log.DebugFormat("GetVehicle");
         }
         try
         {
            List<VehicleModel> vehicles = await DataProvider.GetVehicleList(vehicleType);
            if (m_Log.IsDebugEnabled && Settings.LogReadRequests && Settings.LogDetailed)
            {
               // Indented serialization of the whole list runs only when LogDetailed is also on,
               // so normal debug logging skips that cost.
               m_Log.DebugFormat("<== GetRequests result for vehicles: {0}", JsonConvert.SerializeObject(vehicles, Newtonsoft.Json.Formatting.Indented), false);
            }
            return Request.CreateResponse(HttpStatusCode.OK, vehicles);
         }
         catch (System.Exception e)
         {
            // Error logging also depends on LogReadRequests: with it off, a failure still reaches
            // the caller but leaves no log entry.
            if (m_Log.IsErrorEnabled && Settings.LogReadRequests)
            {
               m_Log.Error("Could not get vehicles", e);
            }
            return InternalError("Could not get vehicles", e);
         }
      }

      /// <summary>
      /// A static field initializer runs in the type initializer, so the declaring type is
      /// VehicleController and the logger is named for this class.
      /// </summary>
      private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
   }
}
