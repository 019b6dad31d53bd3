/*
 * Serves authenticated HTTPS GET requests for the push status list, which take no input. Get
 * awaits GetPushStatus, which reads the list from DataProvider and returns it with status 200. It
 * logs the request, and when LogDetailed is set it also logs the full result as indented JSON.
 * Errors inside the fetch are logged and returned as InternalError with a message; anything thrown
 * earlier reaches Get's catch, which passes no message.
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
    /// Controller interface to fetch the push status list. 
    /// </summary>
    [Authorize] //Needed to avoid annonymous access
    [ForceHttps]
    [CompressContent]
    public class PushStatusController : BaseController
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILogWrapper m_Log =
         LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// GET method which returns IList(PushStatusModel)
        /// </summary>
        /// <returns></returns>
        public async Task<HttpResponseMessage> Get()
        {
            try
            {              
                return await GetPushStatus();
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }
        private async Task<HttpResponseMessage> GetPushStatus()
        {
            var settings = Settings.Instance;
            // Request logging needs both the debug level and the LogReadRequests setting.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests )
            {
                m_Log.DebugFormat("GetPort");
            }
            try
            {

                IList<PushStatusModel> result = await DataProvider.GetPushStatusList();
               
                // The whole list is serialised only when LogDetailed is also on, so that cost is
                // skipped otherwise.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for push status: {0}", JsonConvert.SerializeObject(result,
                        Formatting.Indented));
                }
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                // Logging the error is optional, but the InternalError response is returned either
                // way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get push status", ex);
                }
            
             return InternalError("Could not get push status", ex);
            }

        }

    }
}
