/*
 * Serves a GET endpoint that answers with a greeting built from the configured project name and
 * the tool version, so callers can check that the API responds. Get delegates to GetAbout and
 * turns any exception that escapes into an internal-error response, and GetAbout writes a debug
 * entry only when read-request logging is enabled in the settings.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    public class AboutController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpGet]
        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetAbout();
            }
            catch (Exception e)
            {
                return InternalError(ex: e);
            }
        }

        private async Task<HttpResponseMessage> GetAbout()
        {
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("About");
            }

            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, $"Welcome to {settings.ProjectName} {Tools.Version}! {Environment.NewLine} Master, I listen and obey...");
            }
            catch (Exception e)
            {
                // Error logging here also depends on LogReadRequests, so with that setting off a
                // failure shows only in the response.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("API not working", e);
                }

                return InternalError("API not working", e);
            }
        }
    }
}
