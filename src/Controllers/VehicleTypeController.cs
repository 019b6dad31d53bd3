/*
 * Returns the full list of vehicle types. Get wraps GetVehicleType, which reads DataProvider's
 * list and logs according to the Settings flags. It answers 200 with the list, or an
 * internal-error response if the lookup throws.
 */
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
   public class VehicleTypeController : BaseController
   {
      public async Task<HttpResponseMessage> Get()
      {
         // Only failures outside GetVehicleType's own try block reach this catch, such as reading
         // Settings.Instance.
         try
         {
            return await GetVehicleType();
         }
         catch (System.Exception ex)
         {
            return InternalError(ex: ex);
         }
      }
      private async Task<HttpResponseMessage> GetVehicleType()
      {
         var Settings = CustomerBookingAPI.Settings.Instance;
         if (m_Log.IsDebugEnabled && Settings.LogReadRequests)
         {
            m_Log.DebugFormat("GetVehicleType");
         }
         try
         {
            List<VehicleTypeModel> vehicleTypes = await DataProvider.GetVehicleTypeList();
            // Serializing the list to indented JSON happens only when debug, read-request and
            // detailed logging are all enabled.
            if (m_Log.IsDebugEnabled && Settings.LogReadRequests && Settings.LogDetailed)
            {
               m_Log.DebugFormat("<== GetRequests result for vehicle type: {0}", JsonConvert.SerializeObject(vehicleTypes, Newtonsoft.Json.Formatting.Indented), false);
            }
            return Request.CreateResponse(HttpStatusCode.OK, vehicleTypes);
         }
         catch (System.Exception e)
         {
            if (m_Log.IsErrorEnabled && Settings.LogReadRequests)
            {
               m_Log.Error("Could not get vechile types", e);
            }
            return InternalError("Could not get vehicle types ", e);
         }
      }

      /// <summary>
      /// Initialized in the type initializer, so the declaring type is VehicleTypeController and
      /// the logger carries its name.
      /// </summary>
      private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
   }
}
