/*
 * Returns the supplier list from DataProvider.GetSupplierList as a 200 response. Get takes no
 * input and calls GetSupplier with no port, so the provider receives null. GetSupplierByPort
 * forwards a port string instead. GetSupplier logs according to Settings and calls the provider
 * inside an inner try. If that call fails, it logs and returns a labelled InternalError.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class SupplierController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #region Get

        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                // The port parameter is left at its default, so GetSupplierList is called with
                // null.
                return await GetSupplier();
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }

        /// <summary>
        /// Forwards the port unchanged, so passing null here gives the same call as Get.
        /// </summary>
        private async Task<HttpResponseMessage> GetSupplierByPort(string port)
        {
            try
            {
                return await GetSupplier(port);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        #endregion

        #region GetSupplier
        
        /// <summary>
        /// Retrieves the supplier according to the parameters
        /// </summary>
        private async Task<HttpResponseMessage> GetSupplier(string port = null)
        {
            try
            {
                var settings = Settings.Instance;

                if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                {
                    // Only the method name is logged, since there are no request fields to show.
                    m_Log.DebugFormat("GetSupplier");
                }

                try
                {
                    // The port is passed to the provider exactly as given, with no trimming or
                    // case change.
                    var supplier = await DataProvider.GetSupplierList(port);

                    if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    {
                        // The result is serialized only when debug logging, LogReadRequests and
                        // LogDetailed are all on.
                        m_Log.DebugFormat("<== GetRequests result for supplier: {0}",
                            JsonConvert.SerializeObject(supplier, Formatting.Indented));
                    }

                    return this.Request.CreateResponse(HttpStatusCode.OK, supplier);
                }
                catch (Exception ex)
                {
                    // The error is written only when error logging and LogReadRequests are both
                    // on, but the response below is returned either way.
                    if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    {
                        m_Log.Error("Could not get suppliers", ex);
                    }

                    return InternalError("Could not get suppliers", ex);
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the provider call, such as reading Settings, and returns
                // InternalError with no message.
                return this.InternalError(null, ex);
            }
        }
        #endregion
    }
}
