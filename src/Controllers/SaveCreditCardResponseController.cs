/*
 * Accepts a posted credit card payment response, hands it to DataProvider.SaveCreditCardResponse,
 * and echoes the same model back with HTTP 200. Post rejects a missing body before any save.
 * SaveCreditCardResponse writes start and end debug lines around the save and turns a save failure
 * into an InternalError response. Detailed JSON logging needs the logger's debug level plus the
 * LogSaveRequests and LogDetailed settings.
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
    public class SaveCreditCardResponseController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] CCPaymentResponseModel cCPaymentResponseModel)
        {
            try
            {
                // An empty body, or one Web API could not bind, arrives as null and is answered
                // with InvalidParameterValue without calling the data layer.
                if (cCPaymentResponseModel == null)
                {
                    return InvalidParameterValue("Invalid or empty creditCardResponseModel");
                }

                return await SaveCreditCardResponse(cCPaymentResponseModel);

            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SaveCreditCardResponse(CCPaymentResponseModel cCPaymentResponseModel)
        {
            try
            {
               // This start line is written whatever LogSaveRequests says; only the logger's own
               // level filters it.
               m_Log.DebugFormat("Saving credit card response ... {0}", GetUserAgent(null));

                Settings settings = Settings.Instance;
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat( " Save CreditCardResponse {0}", Newtonsoft.Json.JsonConvert.SerializeObject(cCPaymentResponseModel, Newtonsoft.Json.Formatting.Indented));
                }

                await DataProvider.SaveCreditCardResponse(cCPaymentResponseModel);

                return Request.CreateResponse(HttpStatusCode.OK, cCPaymentResponseModel);
            }
            catch (Exception ex)
            {
                return InternalError("Could not save credit card response" , ex);
            }
            finally
            {
                // Runs after both the success path and the error path, so every save attempt
                // leaves a closing debug line.
                m_Log.Debug("... Saving credit card response");
            }
        }
    }
}
