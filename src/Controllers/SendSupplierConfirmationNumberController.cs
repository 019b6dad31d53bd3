/*
 * Accepts a posted supplier booking update and passes it to
 * DataProvider.SendSupplierConfirmationNumber, answering HTTP 200 with an empty body on success.
 * Post rejects a null model up front and catches anything else that escapes. The private method
 * brackets the call with start and end debug lines and turns a failure into an InternalError
 * response with its own message.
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
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class SendSupplierConfirmationNumberController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);


        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] UpdateSuppBookingModel updateSuppBookingModel)
        {
            try
            {
                // Empty or unbindable bodies arrive as null; they get InvalidParameterValue, and
                // the data layer is never called.
                if (updateSuppBookingModel == null)
                {
                    return InvalidParameterValue("Invalid or empty SendSupplierConfirmationNumber");
                }

                return await SendSupplierConfirmationNumber(updateSuppBookingModel);

            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SendSupplierConfirmationNumber(UpdateSuppBookingModel updateSuppBookingModel)
        {
            try
            {
               m_Log.DebugFormat("Send supplier confirmation number... {0}", GetUserAgent(null));

                Settings settings = Settings.Instance;
                // The serialized model is logged only when debug logging, LogSaveRequests and
                // LogDetailed are all on.
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("Send supplier confirmation number: {0}", JsonConvert.SerializeObject(updateSuppBookingModel), Newtonsoft.Json.Formatting.Indented);
                }

                await DataProvider.SendSupplierConfirmationNumber(updateSuppBookingModel);

                // Unlike the credit card endpoint, nothing is echoed back; the status code alone
                // signals success.
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                return InternalError("Could not send supplier confirmation number", ex);
            }
            finally
            {
                m_Log.Debug("... supplier confirmation number sent");
            }
        }
    }
}
