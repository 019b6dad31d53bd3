/*
 * Lists the active proxy numbers from DataProvider.GetActiveProxyNumbersList as an HTTP 200
 * response. Get forwards to GetActiveProxyNumbers inside a catch-all. The inner method logs the
 * call when debug and read-request logging are on, and logs the full result only when detailed
 * logging is also on. On a provider failure it logs the error and returns InternalError with a
 * fixed message.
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
    [Authorize]
    [CompressContent]
    public class GetActiveProxyNumbersController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetActiveProxyNumbers();
            }
            catch (Exception e)
            {
                // Reached only for exceptions thrown outside the inner try, so no message is
                // passed.
                return InternalError(null, e);
            }
        }


        private async Task<HttpResponseMessage> GetActiveProxyNumbers()
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetActiveProxyNumbers");
            }

            try
            {
                var proxyNumbers = await DataProvider.GetActiveProxyNumbersList();

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for Active Proxy Numbers. {0}", JsonConvert.SerializeObject(proxyNumbers, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, proxyNumbers);
            }
            catch (Exception e)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get Active Proxy Numbers.", e);
                }

                // Unlike the cost center and credit card controllers, no message text is inspected
                // here; every provider failure takes this path.
                return InternalError("Could not get Active Proxy Numbers.", e);
            }
        }
    }
}
