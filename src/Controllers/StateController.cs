/*
 * Serves a GET endpoint that returns the state list from DataProvider.GetStateList as HTTP 200. It
 * has the same two-layer shape as the other read controllers. Get catches anything that escapes,
 * while GetState logs, fetches the list and turns a fetch failure into an InternalError response
 * with a fixed message.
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
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class StateController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Web API routes HTTP GET here by its naming convention, since the method has no verb
        /// attribute.
        /// </summary>
        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetState();
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetState()
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetState");
            }

            try
            {
                List<StateModel> states = await DataProvider.GetStateList();

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for state: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(states, Newtonsoft.Json.Formatting.Indented), false);
                }

                // An empty list still yields 200 with an empty collection, not an error.
                return Request.CreateResponse(HttpStatusCode.OK, states);
            }
            catch (Exception ex)
            {
                // The error is written to the log only when LogReadRequests is on, but the
                // InternalError response is returned either way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get states", ex);
                }

                return InternalError("Could not get states", ex);
            }
        }
    }
}
