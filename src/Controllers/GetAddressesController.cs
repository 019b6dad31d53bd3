/*
 * Looks up addresses by a posted array of integer ids and returns them with HTTP 200. Post rejects
 * a null model or a null Ids array. GetAddresses writes debug-level entry and exit lines without
 * checking IsDebugEnabled, fetches from DataProvider.GetAddresses, and maps any failure to
 * InternalError without logging the exception itself.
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
    [Authorize]
    public class GetAddressesController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] AddressModel addressModel)
        {
            try
            {
                // An empty Ids array is not rejected here and is passed to the provider as is.
                if (addressModel == null || addressModel.Ids == null)
                {
                    return InvalidParameterValue("Invalid or empty addressModel");
                }
                return await GetAddresses(addressModel.Ids);
            }
            catch (Exception e)
            {
                return InternalError(null, e);
            }
        }
        
        private async Task<HttpResponseMessage> GetAddresses(int[] ids)
        {
            // Not gated by IsDebugEnabled or LogReadRequests, so GetUserAgent runs on every
            // request.
            m_Log.DebugFormat("Get Addresses... {0}", GetUserAgent(null));
            Settings settings = Settings.Instance;

            try
            {
                var addresses = await DataProvider.GetAddresses(ids);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for Addresses: {0}", JsonConvert.SerializeObject(addresses, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, addresses);
            }

            catch (Exception e)
            {
                return InternalError("Could not get addresses", e);
            }
            finally
            {
                // Runs after either return, so the exit line is written on success and failure
                // alike.
                m_Log.Debug("... get Addresses");
            }
        }
    }
}
