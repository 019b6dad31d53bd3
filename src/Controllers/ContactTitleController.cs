/*
 * Serves the list of contact titles from the data provider as a 200 response. Get delegates to
 * GetContactTitle and turns any exception that escapes it into an InternalError. GetContactTitle
 * logs the call and, with detailed logging on, the full result as JSON. Its own catch logs the
 * failure and returns an InternalError with a message.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class ContactTitleController : BaseController
    {
        #region Private Variables
        /// <summary>
        /// Logger keyed by this class's type.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType); 
        #endregion

        public async Task<System.Net.Http.HttpResponseMessage> Get()
        {
            try
            {
                return await GetContactTitle();
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        private async Task<System.Net.Http.HttpResponseMessage> GetContactTitle()
        {
            var settings = Settings.Instance;
            // Debug output here needs both debug level and the LogReadRequests setting.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                m_Log.DebugFormat("GetContactTitle");
            try
            {
                var Result = await DataProvider.GetContactTitleList();
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for contact titles: {0}", JsonConvert.SerializeObject(Result, Formatting.Indented), false);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, Result);
            }
            catch (Exception e)
            {
                // The error is logged only when read-request logging is on, but the InternalError
                // response is returned either way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get contact titles", e);
                return this.InternalError("Could not get contact titles", e);
            }
        }
    }
}
