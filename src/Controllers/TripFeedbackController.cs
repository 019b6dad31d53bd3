/*
 * Serves a GET for one booking's trip feedback by passing BookingId to
 * DataProvider.GetTripFeedback and returning the result with status 200. Errors during the fetch
 * are logged when both error logging and LogReadRequests are on, and answered through
 * InternalError.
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
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class TripFeedbackController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // GET: api/TripFeedback
        public async Task<HttpResponseMessage> Get(long BookingId)
        {
            try
            {
                // No range check is made, so zero or negative ids reach the data provider
                // unchanged.
                return await GetTripFeedback(BookingId);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetTripFeedback(long BookingId)
        {
            var settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetTripFeedback");
            }

            try
            {
                // Whatever the provider returns, including null or an empty result, is sent back
                // as 200.
                var data = await DataProvider.GetTripFeedback(BookingId);

                // The indented JSON is built only when debug logging, LogReadRequests and
                // LogDetailed are all on, so the serialization cost is avoided otherwise.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for feedback: {0}", JsonConvert.SerializeObject(data, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, data);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get feedback", ex);
                }
                return InternalError("Could not get feedback", ex);
            }
        }
    }
}
