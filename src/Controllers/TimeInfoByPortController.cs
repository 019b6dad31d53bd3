/*
 * Returns time information for a port, as DataProvider.GetTimeInfo produces it from the posted
 * TimeInfoByPortBodyModel. Post rejects a null body, and then GetTimeInfo logs according to
 * Settings, calls the provider and returns the result with status 200. Failures of the provider
 * call are logged when error logging and LogReadRequests are on, and become an InternalError with
 * a message. Failures outside that call return InternalError with none.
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
    public class TimeInfoByPortController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #region Post

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] TimeInfoByPortBodyModel timeInfoByPortBodyModel)
        {
            try
            {
                // A null body is refused before any logging or data access happens.
                if (timeInfoByPortBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty saveBookingModel");
                }

                return await GetTimeInfo(timeInfoByPortBodyModel);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        #endregion

        #region GetTimeInfoByPort

        /// <summary>
        /// Retrieves the Time info for a port
        /// </summary>
        private async Task<HttpResponseMessage> GetTimeInfo(TimeInfoByPortBodyModel timeInfoByPortBodyModel)
        {
            try
            {
                // Read before the inner try so the inner catch can also use the logging flags.
                var settings = Settings.Instance;

                if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                {
                    m_Log.DebugFormat("GetTimeInfoByPort");
                }

                try
                {
                    // Apart from the null check in Post, no field of the model is checked before
                    // this call.
                    var timeInfo = await DataProvider.GetTimeInfo(timeInfoByPortBodyModel);

                    // The result is serialized only when debug logging, LogReadRequests and
                    // LogDetailed are all on.
                    if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    {
                        m_Log.DebugFormat("<== GetRequests time info by port: {0}",
                            JsonConvert.SerializeObject(timeInfo, Formatting.Indented));
                    }

                    return this.Request.CreateResponse(HttpStatusCode.OK, timeInfo);
                }
                catch (Exception ex)
                {
                    // Logging here depends on both error logging and LogReadRequests, while the
                    // error response is returned regardless.
                    if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    {
                        m_Log.Error("Could not get time info by port", ex);
                    }
                    return InternalError("Could not get time info by port", ex);
                }
            }
            catch (Exception ex)
            {
                // Covers failures before the inner try, such as reading Settings or writing the
                // first debug line.
                return this.InternalError(null, ex);
            }
        }

        #endregion
    }
}
