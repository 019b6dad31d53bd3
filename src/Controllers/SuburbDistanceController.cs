/*
 * Answers a posted suburb-distance request with whatever DataProvider.GetSuburbDistance returns.
 * Post rejects a null body and hands the model unchanged to GetSuburbDistance. GetSuburbDistance
 * logs according to Settings, makes the data call and wraps the result in a 200 response. Failures
 * of the data call go to an inner catch that logs and returns a labelled InternalError, while any
 * other failure reaches an outer catch with no message.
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
    public class SuburbDistanceController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #region Post

        /// <summary>
        /// It retrieves the distance between 2 suburbs
        /// </summary>
        public async Task<HttpResponseMessage> Post([FromBody] SuburbDistanceBodyModel suburbDistanceBodyModel)
        {
            try
            {
                // The only input check: the model's fields are not inspected before the provider
                // call.
                if (suburbDistanceBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty suburbDistanceBodyModel");
                }

                return await GetSuburbDistance(suburbDistanceBodyModel);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        #endregion

        #region GetSuburbDistance
        /// <summary>
        /// Retrieves the distance between 2 suburbs
        /// </summary>
        private async Task<HttpResponseMessage> GetSuburbDistance(SuburbDistanceBodyModel suburbDistanceBodyModel)
        {
            try
            {
                // Read before the inner try because the inner catch also needs its logging flags.
                var settings = Settings.Instance;

                if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                {
                    m_Log.DebugFormat("GetSuburbDistance");
                }


                try
                {
                    // The whole body model is passed through with no field checked or normalised,
                    // unlike the suburb list lookup.
                    var distance = await DataProvider.GetSuburbDistance(suburbDistanceBodyModel);

                    // The result is serialized only when debug logging, LogReadRequests and
                    // LogDetailed are all on.
                    if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    {
                        m_Log.DebugFormat("<== GetRequests result for suburb distance: {0}",
                            JsonConvert.SerializeObject(distance, Formatting.Indented));
                    }

                    return this.Request.CreateResponse(HttpStatusCode.OK, distance);
                }
                catch (Exception ex)
                {
                    // Logging depends on both error logging and LogReadRequests, and the labelled
                    // error response is returned in every case.
                    if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    {
                        m_Log.Error("Could not get suburb distances", ex);
                    }
                    return InternalError("Could not get suburb distances", ex);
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
