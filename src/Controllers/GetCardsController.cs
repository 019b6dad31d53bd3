/*
 * Returns stored credit cards for the ids in the body to an authorized POST. Post checks the body
 * by hand, rejecting a null body or null Ids first and then a null or empty BookingApiKey, before
 * GetCards fetches records from DataProvider. GetCards copies each record into a GetCardsModel,
 * decrypting the card number and expiry fields, and returns the list with status 200. Its own
 * catch turns failures into InternalError, and its finally logs an end marker on every path.
 */
using System;
using System.Collections.Generic;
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
    [JalneNia.CustomerBookingAPI.Filters.CompressContent]
    [Authorize]
    public class GetCardsController : BaseController
    {
        private static readonly SLib.Logger.ILogWrapper m_Log = SLib.Logger.LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] CreditCardBodyModel creditCardBodyModel)
        {
            try
            {
                // Checked before the api key, so a body missing both is reported as invalid cards,
                // not as a missing key.
                if (creditCardBodyModel == null || creditCardBodyModel.Ids == null)
                {
                    return InvalidParameterValue("Invalid or empty get cards.");
                }

                if (creditCardBodyModel.BookingApiKey == null || creditCardBodyModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await GetCards(creditCardBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetCards(CreditCardBodyModel creditCardBodyModel)
        {
            try
            {
                m_Log.DebugFormat("Get Cards... {0}", GetUserAgent());

                var responseInformation = new List<GetCardsModel>();
                var _settings = Settings.Instance;

                var cardsInformation = await DataProvider.GetCreditCards(creditCardBodyModel);
                // An empty result from DataProvider yields an empty list in a 200 response.
                foreach (var item in cardsInformation)
                {
                    var card = new GetCardsModel();
                    card.UserId = item.UserId;
                    card.CardId = item.CardId;
                    card.PassengerId = item.PassengerId;
                    card.UniqueId = item.UniqueId;
                    // Each encrypted field is decrypted only when present; a null stays null in
                    // the output rather than being passed to Tools.Decrypt.
                    card.PAN = item.PAN == null ? null : Tools.Decrypt(item.PAN);
                    card.ExpiryMonth = item.ExpiryMonth == null ? null : Tools.Decrypt(item.ExpiryMonth);
                    card.ExpiryYear = item.ExpiryYear == null ? null : Tools.Decrypt(item.ExpiryYear);
                    responseInformation.Add(card);
                }

                if (m_Log.IsDebugEnabled && _settings.LogReadRequests && _settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for Cards: {0}", JsonConvert.SerializeObject(responseInformation, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, responseInformation);
            }
            catch (Exception ex)
            {
                return InternalError("Could not get cards", ex);
            }
            finally
            {
                // Runs after either the success response or the error response is built.
                m_Log.Debug("... get Cards");
            }
        }
    }
}
