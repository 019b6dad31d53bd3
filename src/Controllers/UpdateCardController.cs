/*
 * Exposes a POST endpoint that updates a stored payment card and replies with its card id. Post
 * requires a body and a non-empty booking API key, then calls UpdateCard. UpdateCard encrypts the
 * card number and expiry month and year in place on the incoming model. It may log the model and
 * passes it to the data provider, returning only the CardId of the stored card. Exceptions from
 * either step become InternalError responses.
 */
namespace JalneNia.CustomerBookingAPI.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Web.Http;
    using System.Threading.Tasks;
    using Models;

    using SLib.Logger;
    using Newtonsoft.Json;
    using JalneNia.CustomerBookingAPI.Filters;

    [ForceHttps]
    [CompressContent]
    [Authorize]
    public class UpdateCardController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
         
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] UpdateCardBodyModel updateCardBodyModel)
        {
            try
            {
                if (updateCardBodyModel == null)
                {
                    return this.InvalidParameterValue("Invalid or empty update card.");
                }
                // A null or zero-length key is rejected. No check is made on the card fields
                // themselves before they are encrypted.
                if (updateCardBodyModel.BookingApiKey == null || updateCardBodyModel.BookingApiKey.Length == 0)
                {
                    return this.InvalidParameterValue("Invalid or empty api key");
                }

                return await this.UpdateCard(updateCardBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateCard(UpdateCardBodyModel updateCard)
        { 
            m_Log.DebugFormat("Update Card... {0}", this.GetUserAgent());

            try
            {
                // The three card fields are overwritten on the request object itself, before
                // logging and storing. The JSON logged below therefore shows these fields
                // encrypted, not as sent.
                updateCard.PAN = Tools.Encrypt(updateCard.PAN);
                updateCard.ExpiryMonth = Tools.Encrypt(updateCard.ExpiryMonth);
                updateCard.ExpiryYear = Tools.Encrypt(updateCard.ExpiryYear);

                var settings = Settings.Instance; 
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed) 
                { 
                    m_Log.DebugFormat("Update Card: {0}", JsonConvert.SerializeObject(updateCard, Formatting.Indented)); 
                } 

                // Only CardId is sent back. If the provider returns null, reading CardId throws
                // and the catch below answers with an InternalError.
                GetCardsModel result = await BaseController.DataProvider.UpdateCard(updateCard).ConfigureAwait(false);

                return this.Request.CreateResponse(HttpStatusCode.OK, result.CardId);
            }
            catch (Exception ex)
            {
                return InternalError("Could not update card", ex);
            }
            finally
            {
                m_Log.Debug("... update card");
            }
        }
    }
}
