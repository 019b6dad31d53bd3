/*
 * Validates a posted credit card model and stores it through the data provider with its sensitive
 * fields encrypted. Post checks, in order, the body, API key, client reference, token, card
 * number, expiry month and year, the response object and its PAN. The first check that fails
 * returns an InvalidParameterValue response. SaveCreditCard then fills the Encrypt counterpart of
 * each of the five values with Tools.Encrypt before calling the provider, and returns 200 with the
 * model's Id. Exceptions in either method become InternalError responses.
 */
using SLib.Logger;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class CreditCardController : BaseController
    {
        #region Private Variables

        /// <summary>
        /// Logger keyed by this class's type.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion


        [HttpPost]
        public async Task<System.Net.Http.HttpResponseMessage> Post([FromBody]Models.CreditCardModel creditCardModel)
        {
            try
            {
                if (creditCardModel == null)
                {
                    return InvalidParameterValue("Invalid or empty creditCardModel");
                }
                if (creditCardModel.BookingApiKey == null || creditCardModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }
                // RefClient is nullable, so a missing client id binds as null and is rejected
                // here.
                if (!creditCardModel.RefClient.HasValue)
                {
                    return InvalidParameterValue("Empty Client");
                }
                if (creditCardModel.Token == null || creditCardModel.Token.Length == 0)
                {
                    return InvalidParameterValue("Empty Token");
                }
                if (creditCardModel.CreditCardNumber == null || creditCardModel.CreditCardNumber.Length == 0)
                {
                    return InvalidParameterValue("Invalid or emptycredit card number");
                }
                if (creditCardModel.ExpiryMonth == null || creditCardModel.ExpiryMonth.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty expiry month");
                }
                if (creditCardModel.ExpiryYear == null || creditCardModel.ExpiryYear.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty expiry year");
                }
                // CreditCardResponse is checked before its PAN, since reading PAN from a null
                // response would throw.
                if (creditCardModel.CreditCardResponse == null)
                {
                    return InvalidParameterValue("Invalid or empty creditCardResponse");
                }
                // PAN is checked only for null, so an empty PAN passes.
                if (creditCardModel.CreditCardResponse.PAN == null)
                {
                    return InvalidParameterValue("Invalid or empty PAN");
                }



                return await SaveCreditCard(creditCardModel);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        private async Task<System.Net.Http.HttpResponseMessage> SaveCreditCard(Models.CreditCardModel creditCardModel)
        {
            try
            {
                // This call is not gated on IsDebugEnabled, unlike the detailed entry below.
                m_Log.DebugFormat("Saving CreditCard... {0}", GetUserAgent());

                var settings = Settings.Instance;
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    // Only RefClient is written, not the serialized model.
                    m_Log.DebugFormat(" Save Card {0}", creditCardModel.RefClient);
                }

                // Each plain value is encrypted into its matching Encrypt property, and these must
                // be set before the provider call below.
                creditCardModel.CreditCardNumberEncrypt = Tools.Encrypt(creditCardModel.CreditCardNumber);
                creditCardModel.ExpiryMonthEncrypt = Tools.Encrypt(creditCardModel.ExpiryMonth);
                creditCardModel.ExpiryYearEncrypt = Tools.Encrypt(creditCardModel.ExpiryYear);
                creditCardModel.TokenEncrypt = Tools.Encrypt(creditCardModel.Token);
                creditCardModel.CreditCardResponse.PANEncrypt = Tools.Encrypt(creditCardModel.CreditCardResponse.PAN);

                await DataProvider.SaveCreditCard(creditCardModel);


                // Id is read from the model after the save completes.
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, creditCardModel.Id);
            }
            catch (Exception e)
            {
                return this.InternalError("Could not save CreditCard", e);
            }
        }

        
    }
}
