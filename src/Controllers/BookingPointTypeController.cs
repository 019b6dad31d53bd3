/*
 * Returns the list of booking point types from the shared data provider as a 200 reply to a GET
 * with no parameters. Failures from the provider are logged when read-request logging is enabled
 * and answered with a 500 reply.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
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
    public class BookingPointTypeController : BaseController
    {
        #region Class variables

        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Http methods

        /// <summary>
        /// Routed as GET because the method name begins with "Get", the Web API naming convention.
        /// </summary>
        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetBookingPointType();
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        #endregion

        #region Private methods

        private async Task<HttpResponseMessage> GetBookingPointType()
        {
            var settings = Settings.Instance;
            // Entry logging needs both debug logging and read-request logging.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetBookingPointType");
            }

            try
            {
                var bookingPointTypeList = await DataProvider.GetBookingPointTypeList();

                // The serialized list is logged only when LogDetailed is also set.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for Booking Point Type: {0}", JsonConvert.SerializeObject(bookingPointTypeList, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, bookingPointTypeList);
            }
            catch (Exception ex)
            {
                // Error logging depends on the same read-request setting; the reply does not.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get booking point type", ex, false, "GetBookingPointType");
                }

                return InternalError("Could not get booking point type", ex);
            }

        }

        #endregion

    }
}
