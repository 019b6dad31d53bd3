/*
 * Returns a client's account details to an authorized POST. Post rejects a null body, or one that
 * fails its data-annotation rules, with InvalidParameterValue. GetClientAccount then passes the
 * whole body to DataProvider and returns the result with status 200. On failure, exceptions are
 * logged when error logging and read-request logging are on, then rethrown from both methods, so
 * the failed request's outcome is left to the Web API pipeline.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [JalneNia.CustomerBookingAPI.Filters.ForceHttps]
    [Authorize]
    [JalneNia.CustomerBookingAPI.Filters.CompressContent]
    public class ClientAccountDetailsController : BaseController
    {
        private static readonly SLib.Logger.ILogWrapper m_Log = SLib.Logger.LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post(ClientAccountBodyModel req)
        {
            if (req == null)
            {
                return InvalidParameterValue("Invalid or empty ClientAccount");
            }
            var context = new System.ComponentModel.DataAnnotations.ValidationContext(req);
            var results = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
            // True makes the validator check every attribute on every property, and failures land
            // in results.
            var isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(req, context, results, true);
            if (!isValid)
            {
                var errorMessages = string.Join(", ", results.Select(r => r.ErrorMessage));
                return InvalidParameterValue(errorMessages);
            }

            try
            {
                return await GetClientAccount(req);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task<HttpResponseMessage> GetClientAccount(ClientAccountBodyModel req)
        {
            var _settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && _settings.LogReadRequests)
                m_Log.DebugFormat("GetClientAccountDetails");

            try
            {
                var result = await DataProvider.GetClientAccountDetails(req);

                // The indented JSON of the result is built only when debug logging, read-request
                // logging and detailed logging are all on.
                if (m_Log.IsDebugEnabled && _settings.LogReadRequests && _settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for ClientAccount: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && _settings.LogReadRequests)
                    m_Log.Error($"Could not get GetClientAccountDetails", ex);

                throw;
            }
        }
    }
}
