/*
 * Returns the card list from DataProvider.GetCards as an HTTP 200 response and takes no request
 * parameters. Get wraps GetCreditCardDetails in a catch-all that yields InternalError with no
 * message. GetCreditCardDetails logs under the Settings.Instance flags and turns provider failures
 * into error responses.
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
    public class CreditCardDetailsController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetCreditCardDetails();
            }
            catch (Exception e)
            {
                return InternalError(null, e);
            }
        }


        private async Task<HttpResponseMessage> GetCreditCardDetails()
        {
            // Read once per request, so every log gate below uses the same settings object.
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("ReadCreditCard");
            }

            try
            {
                var Cards = await DataProvider.GetCards();

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    // Logged only at detail level; the serialized list holds whatever card fields
                    // the provider returns.
                    m_Log.DebugFormat("<== GetRequests result for credit card details: {0}", JsonConvert.SerializeObject(Cards, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, Cards);
            }
            catch (Exception e)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get credit card.", e);
                }

                // Same message test as the cost center controller: an exception message containing
                // "Invalid API key." yields a 500 with separate error and cause fields, and every
                // other failure goes to InternalError.
                if (e.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new
                    {
                        error = "Could not get credit card..",
                        cause = "Invalid API Key."
                    });
                }
                    
                return InternalError("Could not get credit card.", e);
            }
        }
    }
}
