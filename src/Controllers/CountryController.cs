/*
 * Serves the country list over Web API. Get delegates to GetCountry, which loads countries from
 * DataProvider, optionally logs them as indented JSON and returns 200 with the list. Failures
 * while loading are logged and answered with InternalError. Get's own catch handles anything
 * thrown outside that inner try, such as reading Settings.Instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps()]
    [Authorize]	
    [CompressContent()]
    public class CountryController : BaseController
    {
        private static readonly SLib.Logger.ILogWrapper m_Log = SLib.Logger.LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the country.
        /// </summary>
        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetCountry();
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetCountry()
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                m_Log.DebugFormat("GetCountry");

            try
            {
                List<CountryModel> response = await DataProvider.GetCountryList();

                // Serializing the whole list is costly, so it runs only when debug logging,
                // read-request logging and detailed logging are all on.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for countries: {0}", JsonConvert.SerializeObject(response, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, response);
            }
            catch
            (Exception ex)
            {
                // The error is logged only when read-request logging is on, but the error response
                // is returned either way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get countries", ex);

                return InternalError("Could not get countries", ex);
            }
        }
    }
}
