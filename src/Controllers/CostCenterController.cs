/*
 * Returns cost center details for a posted body that carries a booking API key. Post rejects a
 * null body, or a null or empty BookingApiKey, through InvalidParameterValue before any data
 * access. GetCostCenter then passes the whole body model to DataProvider.GetCostCenters and
 * returns the result with HTTP 200. Failures are logged under the LogReadRequests flag and mapped
 * to error responses.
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
    [ForceHttpsAttribute]
    [Authorize]
    [CompressContent]
    public class CostCenterController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] CostCenterBodyModel costCenterBodyModel)
        {
            try
            {
                if (costCenterBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty costCenterBodyModel");
                }
                // Only null and zero length are rejected; a whitespace-only key passes on to the
                // data provider.
                if (costCenterBodyModel.BookingApiKey == null || costCenterBodyModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }                
                return await GetCostCenter(costCenterBodyModel);
            }
            catch (Exception e)
            {
                return InternalError(null, e);
            }
        }

        private async Task<HttpResponseMessage> GetCostCenter(CostCenterBodyModel costCenterBodyModel)
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetCostCenterDetails");
            }

            try
            {
                // The full body, key included, goes to the provider; the key is not checked here
                // beyond being non-empty.
                var costCenter = await DataProvider.GetCostCenters(costCenterBodyModel);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests CostCenter Details: {0}", JsonConvert.SerializeObject(costCenter, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, costCenter);
            }
            catch (Exception e)
            {

                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get cost center details.", e);
                }

                // A failure whose message contains the exact text "Invalid API key." (an ordinal,
                // case-sensitive match) gets a fixed 500 body with error and cause fields instead
                // of InternalError; any other message, e.g. "Invalid api key", falls through to
                // the line below.
                if (e.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new
                    {
                        error = "Could not get cost center details.",
                        cause = "Invalid API Key."
                    });
                }

                return InternalError("Could not get cost center details.", e);
            }
        }
    }
}
