/*
 * Serves the airline list from DataProvider as an HTTP 200 response. Get delegates to GetAirlines
 * and turns any exception that escapes it into an InternalError response with no message.
 * GetAirlines logs the call and, when detailed logging is also on, the result serialized as
 * indented JSON, each gated by Settings.Instance flags.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttpsAttribute]
    [CompressContent]
    public class AirlinesController : BaseController
    {
        /// <summary>
        /// One logger per controller type, shared by all requests; the type comes from reflection
        /// on the declaring type of the running static initializer.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetAirlines();
            }
            catch (Exception e)
            {
                // Outer guard: catches anything thrown outside GetAirlines' own handler and passes
                // no message.
                return InternalError(null, e);
            }
        }


        private async Task<HttpResponseMessage> GetAirlines()
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetAirlines");
            }

            try
            {
                var airlines = await DataProvider.GetAirlines();

                // The full indented serialization runs only when debug, read-request and detailed
                // logging are all enabled.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for airlines: {0}", JsonConvert.SerializeObject(airlines, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, airlines);
            }
            catch (Exception e)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get airlines", e);
                }

                return InternalError("Could not get airlines", e);
            }
        }
    }
}
