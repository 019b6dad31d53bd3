/*
 * Returns a passenger's stored cards for a posted credit card body. Post requires a body with a
 * non-null PassengerId and a non-empty BookingApiKey. The private worker then fetches the card
 * records from the data provider, copies each into a GetCardsModel, and passes the PAN and expiry
 * fields through Decrypt. The copies are returned with status OK. An "Invalid API key." message
 * produces a fixed 500 body, and other failures go through InternalError.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

#endregion

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// This controller is used to fetch the stored cards of a passenger.
    /// </summary>
    [ForceHttps]
    [CompressContent]
    [Authorize]
    public class GetCardsByPassengerController : BaseController
    {
        // Declare the m_Log field
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Post handler with the credit card body model posted in the body of the request.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] CreditCardBodyModel creditCardBodyModel)
        {
            try
            {
                // A null body and a null PassengerId get the same error message.
                if (creditCardBodyModel == null || creditCardBodyModel.PassengerId == null)
                {
                    return InvalidParameterValue("Invalid or empty get cards by passenger.");
                }

                if (creditCardBodyModel.BookingApiKey == null || creditCardBodyModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await GetCardsByPassenger(creditCardBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }
      

        private async Task<HttpResponseMessage> GetCardsByPassenger(CreditCardBodyModel creditCardBodyModel)
        {
            // This entry log and the exit log in finally are not gated by the Settings flags,
            // unlike the result log below.
            m_Log.DebugFormat("Get cards by passenger... {0}", GetUserAgent());
            try
            {
                List<GetCardsModel> lstResults = new List<GetCardsModel>();
                // Settings is read here only for the flags that gate the result count log.
                Settings current = Settings.Instance;

                var result = await DataProvider.GetCreditCardsByPassenger(creditCardBodyModel);

                // Each provider record is copied into a new GetCardsModel, so only the six
                // assigned fields reach the response.
                foreach (var item in result)
                {
                    GetCardsModel objGetCardsModel = new GetCardsModel();
                    objGetCardsModel.UserId = item.UserId;
                    objGetCardsModel.CardId = item.CardId;
                    objGetCardsModel.PassengerId = item.PassengerId;
                    objGetCardsModel.UniqueId = item.UniqueId;
                    // Null PAN and expiry values stay null instead of being passed to Decrypt;
                    // non-null values are replaced by Decrypt's output.
                    objGetCardsModel.PAN = item.PAN == null ? null : item.PAN.Decrypt();
                    objGetCardsModel.ExpiryMonth = item.ExpiryMonth == null ? null : item.ExpiryMonth.Decrypt();
                    objGetCardsModel.ExpiryYear = item.ExpiryYear == null ? null : item.ExpiryYear.Decrypt();
                    lstResults.Add(objGetCardsModel);
                }

                if (m_Log.IsDebugEnabled && current.LogReadRequests && current.LogDetailed)
                {
                    // Only the number of cards is logged, never the card fields themselves.
                    m_Log.DebugFormat("<== GetRequests result for cards by passenger: {0} card(s).", lstResults.Count);
                }

                return Request.CreateResponse(HttpStatusCode.OK, lstResults);
            }
            catch (Exception ex)
            {
                // Error occurred, return 500
                if (ex.Message.Contains("Invalid API key."))
                {
                    // This matches the exception message text case-sensitively and returns a 500
                    // with a fixed inner_exception in place of the original exception.
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new {error_message = "Could not get cards by passenger.", inner_exception = "Invalid API Key."});
                }

                return InternalError("Could not get cards by passenger.", ex);
            }
            finally
            {
                // Runs on every exit path, success or error, after the response has been built.
                m_Log.Debug("... get cards by passenger");
            }
        }
    }
}
