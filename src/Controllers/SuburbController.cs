/*
 * Returns the suburbs that match an optional state filter and an optional suburb filter. Post,
 * GetByState and GetBySuburb each forward the same body model unchanged to GetSuburbs. GetSuburbs
 * upper-cases both fields, logs according to Settings, asks DataProvider.GetSuburbList and answers
 * 200 with the result. An inner catch turns failures of the data call into a logged, labelled
 * error, and an outer catch covers everything else with no message.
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
    public class SuburbController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #region Post

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] SuburbBodyModel suburb)
        {
            try
            {
                // No null check is made here, so a null body is handled by the catch blocks inside
                // GetSuburbs.
                return await GetSuburbs(suburb);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }


        #endregion

        /// <summary>
        /// Behaves the same as Post; the body model is passed on as is.
        /// </summary>
        public async Task<HttpResponseMessage> GetByState(SuburbBodyModel suburbBody)
        {
            try
            {
                return await GetSuburbs(suburbBody);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }

        public async Task<HttpResponseMessage> GetBySuburb(SuburbBodyModel suburbBody)
        {
            try
            {
                return await GetSuburbs(suburbBody);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }





        #region GetSuburbs
        /// <summary>
        /// Retrieves the list of suburbs acording to the parameters
        /// </summary>
        private async Task<HttpResponseMessage> GetSuburbs(SuburbBodyModel suburbBody)
        {
            try
            {
                // A missing state becomes the sentinel "ALL"; for example, null gives "ALL" and
                // "nsw" gives "NSW". The caller's model is changed in place.
                suburbBody.State = (suburbBody.State == null ? "ALL" : suburbBody.State).ToUpper();
                // A missing suburb becomes an empty string, so GetSuburbList never receives a null
                // suburb from this method.
                suburbBody.Suburb = (suburbBody.Suburb == null ? "" : suburbBody.Suburb).ToUpper();
                var settings = Settings.Instance;
                if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                {
                    m_Log.DebugFormat("GetSuburbs(state:{0}, suburb:{1})", suburbBody.State, suburbBody.Suburb);
                }


                try
                {
                    // The "ALL" sentinel goes back to null for the provider, so sending "all" in
                    // any case gives the same result as sending no state.
                    var suburbs = await DataProvider.GetSuburbList(suburbBody.State == "ALL" ? null : suburbBody.State, suburbBody.Suburb);
                    if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    {
                        m_Log.DebugFormat("<== GetSuburbs result for [suburb:{0} state:{1}]: {2}", suburbBody.Suburb, suburbBody.State,
                            JsonConvert.SerializeObject(suburbs, Formatting.Indented));
                    }


                    return this.Request.CreateResponse(HttpStatusCode.OK, suburbs);
                }
                catch (Exception ex)
                {
                    // The error is written only when error logging and LogReadRequests are both
                    // on, but the error response is returned either way.
                    if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    {
                        m_Log.Error("Could not get suburbs", ex);
                    }

                    return InternalError("Could not get suburbs", ex);
                }
            }
            catch (Exception ex)
            {
                // Reached when the body is null, because the normalisation above dereferences it,
                // or when reading Settings or logging fails. Both return InternalError with no
                // message.
                return this.InternalError(null, ex);
            }
        }

        #endregion
    }
}
