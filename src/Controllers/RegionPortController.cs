/*
 * Returns the region port list from DataProvider.GetRegionPortList as a 200 response to a
 * parameterless GET. It follows the same pattern as PortController: Get wraps the private
 * GetRegionPort, which owns the logging and turns data-layer failures into InternalError. Get's
 * catch handles anything thrown outside that inner try.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class RegionPortController : BaseController
    {
        #region private variables

        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region public methods

        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetRegionPort();
            }
            catch (System.Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetRegionPort()
        {
            var settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetRegionPort");
            }

            HttpResponseMessage responseMessage;
            try
            {
                var ports = await DataProvider.GetRegionPortList();

                // The list is serialized for the log only when debug, LogReadRequests and
                // LogDetailed are all on, so normal requests skip that cost.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for region ports: {0}", JsonConvert.SerializeObject(ports, Formatting.Indented), false);
                }

                responseMessage = Request.CreateResponse(HttpStatusCode.OK, ports);
            }
            catch (System.Exception ex)
            {
                // With LogReadRequests off the failure is not logged here, but the exception still
                // reaches InternalError.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get region ports", ex);
                }

                responseMessage = InternalError("Could not get region ports", ex);
            }
            return responseMessage;
        }

        #endregion
    }
}
