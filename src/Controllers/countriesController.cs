/*
 * Serves the country list from the data provider as a 200 response. Get only delegates and turns
 * any exception that escapes GetCountries into an InternalError. GetCountries logs the call and,
 * with detailed logging, the full JSON result. Its own catch logs the failure and returns an
 * InternalError with a message.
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
    public class countriesController : BaseController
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
                return await GetCountries();
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        private async Task<System.Net.Http.HttpResponseMessage> GetCountries()
        {
            var settings = Settings.Instance;
            // Settings are read before the try, so a failure here is caught by Get instead.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                m_Log.DebugFormat("GetCountries");
            try
            {
                var Result = await DataProvider.GetCountryList();
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for countries: {0}", JsonConvert.SerializeObject(Result, Formatting.Indented), false);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, Result);
            }
            catch (Exception e)
            {
                // The error is logged only with read logging on, but the InternalError is always
                // returned.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get countries", e);
                return this.InternalError("Could not get countries", e);
            }
        }
    }
}
