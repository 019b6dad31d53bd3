/*
 * Looks up a merchant's details by the API key in the posted MerchantBodyModel and returns them
 * with MerchantId and Password decrypted. Post rejects a null body or a null or empty key.
 * GetMerchantDetails then calls DataProvider.GetMerchantDetails, decrypts the two fields with
 * Tools.Decrypt and answers 200 with the model. Data-layer failures whose message mentions an
 * invalid API key get a fixed 500 body; other failures go through InternalError.
 */
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{

    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class MerchantController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodInfo.GetCurrentMethod().DeclaringType);


        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody]MerchantBodyModel merchantBodyModel)
        {
            try
            {
                if (merchantBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty merchantBodyModel");
                }
                // A whitespace-only key has a nonzero length and passes this check.
                if (merchantBodyModel.BookingApiKey == null || merchantBodyModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }
                return await GetMerchantDetails(merchantBodyModel);
            }
            catch (System.Exception ex)
            {
                return InternalError(null, ex);
            }
            
        }
        private async Task<HttpResponseMessage> GetMerchantDetails(MerchantBodyModel merchantBodyModel)
        {
            var settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetMerchantDetails");
            }

            HttpResponseMessage responseMessage;
            try
            {
                MerchantModel result = await DataProvider.GetMerchantDetails(merchantBodyModel);

                // Null fields stay null rather than being handed to Decrypt, and the decrypted
                // values replace the stored ones on the returned model.
                result.MerchantId = result.MerchantId == null ? null : Tools.Decrypt(result.MerchantId);
                result.Password = result.Password == null ? null : Tools.Decrypt(result.Password);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    // The password is cleared only while the model is serialized and is then put
                    // back, so the log never holds it while the response still carries the
                    // decrypted value.
                    var password = result.Password;
                    result.Password = null;
                    var loggedResult = JsonConvert.SerializeObject(result, Formatting.Indented);
                    result.Password = password;
                    m_Log.DebugFormat("<== GetRequests Merchant Details: {0}", loggedResult, false);
                }

                responseMessage = Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (System.Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get merchant details.", ex);
                }

                // The key error is recognized by a substring of the exception message, so if the
                // data layer words it differently the failure takes the generic InternalError path
                // instead.
                if (ex.Message.Contains("Invalid API key."))
                {
                    responseMessage = Request.CreateResponse(HttpStatusCode.InternalServerError, new { message = "Could not get merchant details.", detail = "Invalid API Key." });
                }
                else
                {
                    responseMessage = InternalError("Could not get merchant details.", ex);
                }

            }
            return responseMessage;
        }
    }
}
