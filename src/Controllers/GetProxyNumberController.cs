using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;

using SLib.Logger;
using System.Reflection;
using JalneNia.CustomerBookingAPI;
using Newtonsoft.Json;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Returns proxy number for a booking. This proxy number can be used for inbound communications from the engaged passenger which are intended for the driver assigned to the vehicle for this booking. For example using this proxy number the engaged passeger can call the driver assigned to the vehicle for the booking directly without knowing the driver mobile number.
    /// This proxy number is valid throughout the booking and after the booking is finished or cancelled.
    /// A limited number of calls can be made for each proxy number per booking.
    /// If the driver does not answer for the first time, engaged passenger could leave a message and driver can call back later.
    /// In order to proceed with the next call, engaged passenger must get a new proxy number by calling this function again.        
    /// Note: Engaged passenger can call the proxy number and donot require to save the number 
    /// </summary>

    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetProxyNumberController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The booking id comes from the query string, and no range check is made before the
        /// lookup.
        /// </summary>
        public async Task<HttpResponseMessage> Get(long BookingId)
        {
            try
            {
                return await GetProxyNumber(BookingId);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetProxyNumber(long BookingId)
        {
            Settings gs = Settings.Instance;

            if (m_Log.IsDebugEnabled && gs.LogReadRequests)
            {
                m_Log.DebugFormat("GetProxyNumber");
            }

            try
            {
                // Each call may hand out a new proxy number, because calls are limited per number;
                // the result should not be cached.
                var result = await DataProvider.GetProxyNumber(BookingId);

                if (m_Log.IsDebugEnabled && gs.LogReadRequests)
                {
                    if (gs.LogDetailed)
                    {
                        // Detailed logging writes the proxy number itself into the debug log.
                        m_Log.DebugFormat("<== GetRequests result for proxy number: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);
                    }
                }

                // The untyped CreateResponse lets content negotiation pick the format for whatever
                // type the provider returns.
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                // Failures are logged only when LogReadRequests is on, then reported as an
                // internal error.
                if (m_Log.IsErrorEnabled && gs.LogReadRequests)
                {
                    m_Log.Error("Could not proxy number.", ex);
                }

                return InternalError("Could not proxy number.", ex);
            }
        }
    }
}
