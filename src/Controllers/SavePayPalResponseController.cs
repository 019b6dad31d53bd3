/*
 * Stores a PayPal response. Post rejects a null body. SavePayPalResponse then optionally logs the
 * model, passes it to the data provider and replies with the model's Id as read after the save.
 * Unlike the other save controllers, no data-annotation validation runs on this model. Exceptions
 * become internal-error responses.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using System.Net;
using System.Net.Http;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Authorize rejects callers who are not authenticated before Post runs.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class SavePayPalResponseController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, null);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] PayPalResponseModel payPalResponseModel)
        {
            try
            {

                if (payPalResponseModel == null)
                {
                    return InvalidParameterValue($"Invalid or empty applePayResponseModel");
                }
                

                return await SavePayPalResponse(payPalResponseModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SavePayPalResponse(PayPalResponseModel payPalResponseModel)
        {
            try
            {
                m_Log.DebugFormat("Saving paypal response ... {0}", GetUserAgent());

                Settings instance = Settings.Instance;
                // The model is serialized with indentation only when debug is on and both
                // LogSaveRequests and LogDetailed are set.
                if (m_Log.IsDebugEnabled && instance.LogSaveRequests && instance.LogDetailed)
                {
                    m_Log.DebugFormat(" Save PayPalResponse {0}",
                        Newtonsoft.Json.JsonConvert.SerializeObject(payPalResponseModel, Newtonsoft.Json.Formatting.Indented));
                }


                await DataProvider.SavePayPalResponse(payPalResponseModel);

                return this.Request.CreateResponse(HttpStatusCode.OK, payPalResponseModel.Id);
            }
            catch (Exception ex)
            {
                return InternalError("Could not save apple pay response", ex);
            }
            finally
            {
                // The finally block writes a closing debug entry on every path, including when the
                // save throws.
                m_Log.Debug("... Saving apple pay response");
            }
        }
   
    }
}
