/*
 * Returns the locality list from DataProvider.GetLocalityList as a 200 response, either with no
 * model through GET or with a posted LocalityBodyModel through POST. Both actions funnel into one
 * private GetLocality, which does the logging, the data call and the mapping of data-layer errors
 * to an error response. The public actions only catch what escapes it.
 */
using Newtonsoft.Json;
using SLib.Logger;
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
    public class LocalityController : BaseController
    {
        #region private variables

        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region public methods

        /// <summary>
        /// GET passes no model, so GetLocality forwards its default null to the data provider.
        /// </summary>
        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetLocality();
            }
            catch (System.Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        /// <summary>
        /// Unlike the other body-taking actions here, the posted model is not null-checked, so a
        /// null model reaches GetLocalityList just as it does from GET.
        /// </summary>
        public async Task<HttpResponseMessage> Post([FromBody]LocalityBodyModel localityBodyModel)
        {
            try
            {
                return await GetLocality(localityBodyModel);
            }
            catch (System.Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        #endregion

        #region private and protected methods

        private async Task<HttpResponseMessage> GetLocality(LocalityBodyModel localityBodyModel = null)
        {
            var settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetLocality");
            }

            HttpResponseMessage responseMessage;
            try
            {
                var locations = await DataProvider.GetLocalityList(localityBodyModel);

                // The locations are serialized for the log only when all three switches are on,
                // which keeps that cost off normal requests.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for locality: {0}", JsonConvert.SerializeObject(locations, Formatting.Indented), false);
                }

                responseMessage = Request.CreateResponse(HttpStatusCode.OK, locations);
            }
            catch (System.Exception ex)
            {
                // Error logging shares the LogReadRequests switch, so with it off the failure is
                // only passed to InternalError.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get locality", ex);
                }

                responseMessage = InternalError("Could not get locality", ex);
            }
            return responseMessage;
        }

        #endregion
    }
}
