/*
 * Stores an Apple Pay response sent by an authenticated client over HTTPS. Post rejects a missing
 * body and passes the model to SaveApplePayResponse. That method logs the caller's user agent,
 * optionally dumps the model as JSON, awaits DataProvider.SaveApplePayResponse and answers with
 * status 200 carrying the model's Id. Its finally block writes a closing debug line whether the
 * save succeeds or fails.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [Authorize] //Needed to avoid anonymous access
    [ForceHttps]
    [CompressContent]
    public class SaveApplePayResponseController : BaseController
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILogWrapper m_Log =
            LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] ApplePayResponseModel applePayResponseModel)
        {
            try
            {
                if (applePayResponseModel == null)
                {
                    return InvalidParameterValue("Invalid or empty applePayResponseModel");
                }

                return await SaveApplePayResponse(applePayResponseModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SaveApplePayResponse(ApplePayResponseModel applePayResponseModel)
        {
            try
            {
                // This line is not wrapped in an IsDebugEnabled check, so GetUserAgent is called
                // on every save.
                m_Log.DebugFormat("Saving apple pay response ... {0}", GetUserAgent());
                var settings = Settings.Instance;
                // The model is dumped only when debug is enabled and both LogSaveRequests and
                // LogDetailed are set; this controller keys on the save flag, not the read flag.
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat(" Save ApplePayResponse {0}",
                        JsonConvert.SerializeObject(applePayResponseModel, Formatting.Indented));
                }
                await DataProvider.SaveApplePayResponse(applePayResponseModel);

                // Id is read only after the awaited save has finished.
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, applePayResponseModel.Id);
            }
            catch (Exception ex)
            {
                return InternalError("Could not save apple pay response", ex);
            }
            finally
            {
                m_Log.Debug("... Saving apple pay response");
            }
        }
    }
}
