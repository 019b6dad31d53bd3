/*
 * Answers a POST with the suburbs that DataProvider.GetSuburbListByPort finds for the posted port
 * criteria, returned as HTTP 200. Post forwards the body to GetSubrubByPort and catches anything
 * that escapes. The inner method logs, runs the query, may log the result as indented JSON, and
 * turns a query failure into an InternalError response.
 */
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
    public class SuburbByPortController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] SuburbByPortBodyModel suburbByPortBodyModel)
        {
            try
            {
                // Unlike the other POST controllers, no null check runs here; the bound body goes
                // straight to the query, null or not.
                return await GetSubrubByPort(suburbByPortBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetSubrubByPort(SuburbByPortBodyModel suburbByPortBodyModel)
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetSuburbs");
            }

            try
            {
                // The result keeps whatever type DataProvider returns and is serialized into the
                // response as is.
                var model = await DataProvider.GetSuburbListByPort(suburbByPortBodyModel);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for suburbs: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(model, Newtonsoft.Json.Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, model);
            }
            catch (Exception ex)
            {
                // Whether the error is logged depends on LogReadRequests, even though this lookup
                // arrives by POST.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get suburbs", ex);
                }

                return InternalError("Could not get suburbs", ex);
            }
        }
    }
}
