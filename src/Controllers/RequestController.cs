/*
 * Serves a GET endpoint that returns the request list from DataProvider as an HTTP 200 response.
 * Get wraps GetRequest in a catch-all. GetRequest logs, fetches the list, may log the result as
 * indented JSON, and turns a fetch failure into an InternalError response. Logging depends on the
 * logger's level and on Settings flags, which are read once per call.
 */
using SLib.Logger;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Authorize from Web API rejects unauthenticated callers before the action runs; the other two
    /// attributes come from the project's Filters namespace.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class RequestController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetRequest();
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetRequest()
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetRequest");
            }

            // Settings.Instance and the first log call run before this try, so a failure there is
            // caught by Get instead, with no message.
            try
            {
                List<RequestModel> requests = await DataProvider.GetRequestList();

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for requests: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(requests, Newtonsoft.Json.Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, requests);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get requests", ex);
                }

                return InternalError("Could not get requests", ex);
            }
        }
    }
}
