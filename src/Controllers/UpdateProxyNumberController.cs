/*
 * Accepts an authenticated POST that sets the proxy contact number for a booking and stores it
 * through the shared data provider. Post requires a body that has a BookingId value.
 * UpdateProxyNumber logs the request, calls DataProvider.UpdateProxyNumber and replies 200
 * "Success", and it turns a foreign-key failure into a readable error.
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
using JalneNia.DatabaseProvider;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// UpdateProxyNumber controller class.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class UpdateProxyNumberController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// UpdateProxyNumber operation.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] ProxyContactNumberModel proxyContactNumberModel)
        {
            try
            {
                // BookingId is nullable, so a body without it is rejected here before any database
                // call.
                if (proxyContactNumberModel == null || !proxyContactNumberModel.BookingId.HasValue)
                {
                    return InvalidParameterValue("Invalid or empty UpdateProxyNumber");
                }

                return await UpdateProxyNumber(proxyContactNumberModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateProxyNumber(ProxyContactNumberModel proxyContactNumberModel)
        {
            try
            {
                m_Log.DebugFormat("Update Proxy Number... {0}", GetUserAgent());
                Settings currentSettings = Settings.Instance;

                if (m_Log.IsDebugEnabled && currentSettings.LogSaveRequests && currentSettings.LogDetailed) 
                    m_Log.DebugFormat("Update Proxy Number: {0}", JsonConvert.SerializeObject(proxyContactNumberModel, Formatting.Indented));

                await BaseController.DataProvider.UpdateProxyNumber(proxyContactNumberModel);

                return Request.CreateResponse(HttpStatusCode.OK, "Success");
            }
            catch (Exception ex)
            {
                // A BookingId with no matching row violates the foreign key, and the caller gets a
                // 500 with Error and Message fields naming that cause. The check matches on
                // message text, so it depends on the exact wording the database puts in the
                // exception.
                if(ex.Message.Contains("conflicted with the FOREIGN KEY constraint"))
                    return Request.CreateResponse(HttpStatusCode.InternalServerError,
                    new
                    {
                        Error = "Could not update Proxy Number",
                        Message = "BookingId does not exist."
                    });

                // Every other failure takes the generic internal-error path.
                return InternalError("Could not update Proxy Number", ex);
            }
            finally
            {
                // Written after success and after failure alike.
                m_Log.Debug("... Proxy Number updated");
            }
        }
    }
}
