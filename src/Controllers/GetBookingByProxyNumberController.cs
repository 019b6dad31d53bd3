/*
 * Returns a single booking, looked up through the data provider, from a posted proxy number body.
 * Post rejects a null body or a missing or empty BookingApiKey, then delegates to the private
 * worker. The worker fetches the booking, optionally logs it, and answers OK with it; errors
 * become InternalError responses.
 */
#region

using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

#endregion

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    ///     This will return booking by proxy number.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetBookingByProxyNumberController : BaseController
    {
        // Declare the m_Log field
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] ProxyNumberBodyModel proxyNumberBody)
        {
            try
            {
                // Only the body itself and its BookingApiKey are validated here; every other field
                // goes to the data provider as given.
                if (proxyNumberBody == null)
                {
                    return InvalidParameterValue("Invalid or empty proxy number.");
                }

                if (proxyNumberBody.BookingApiKey == null || proxyNumberBody.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key.");
                }

                return await BookingByProxyNumber(proxyNumberBody);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions that escape the worker give an InternalError with no
                // message.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> BookingByProxyNumber(ProxyNumberBodyModel proxyNumberBody)
        {
            Settings current = Settings.Instance;
            if (m_Log.IsDebugEnabled && current.LogReadRequests)
            {
                m_Log.DebugFormat("GetBookingByProxyNumber");
            }

            try
            {
                // The whole body model is passed on, so the lookup rules rest with the data
                // provider, and its result is sent back as is with status OK.
                BookingModel result = await DataProvider.GetBookingByProxyNumber(proxyNumberBody);

                if (m_Log.IsDebugEnabled && current.LogReadRequests && current.LogDetailed)
                {
                    // Detailed logging serializes the booking to indented JSON and requires debug
                    // level plus both LogReadRequests and LogDetailed.
                    m_Log.DebugFormat("<== GetRequests result for booking by proxy number: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && current.LogReadRequests)
                {
                    m_Log.Error("Could not get booking by proxy number.", ex);
                }

                // Provider failures are logged at error level when LogReadRequests is on and are
                // mapped to this fixed message.
                return InternalError("Could not get booking by proxy number.", ex);
            }
        }
    }
}
