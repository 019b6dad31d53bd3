/*
 * Returns a price quote, including sundries, for a posted booking request. Post rejects a missing
 * body or an empty BookingApiKey with an invalid-parameter response before any data access. It
 * then hands the model to GetQuote, which passes it unchanged to
 * DataProvider.GetBookingPriceWithSundries and returns the resulting list with status 200.
 * TDDBException failures are reported without the generic message and without error logging, while
 * any other failure is logged and reported with that message.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetQuoteWithSundriesController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // with Api key
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] GetQuoteRequestModel QuoteBookingModel)
        {
            try
            {

                if (QuoteBookingModel == null)
                    return InvalidParameterValue("Invalid or empty BookingInformation");

                // Null is checked first so that reading Length cannot throw; an empty key is
                // handled the same way as a missing one.
                if (QuoteBookingModel.BookingApiKey == null || QuoteBookingModel.BookingApiKey.Length == 0)
                    return InvalidParameterValue("Invalid or empty api key");

                // No other field of the request is checked before the data call.
                return await GetQuote(QuoteBookingModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        //==========================================================================================================
        private async Task<HttpResponseMessage> GetQuote(GetQuoteRequestModel QuoteBookingModel)
        {
            Settings st = Settings.Instance;
            if (m_Log.IsDebugEnabled && st.LogReadRequests)
                m_Log.DebugFormat("GetQuote");

            try
            {
                List<QuoteWithSundriesModel> QuoteBookingModelsList = await DataProvider.GetBookingPriceWithSundries(QuoteBookingModel);

                if (m_Log.IsDebugEnabled && st.LogReadRequests && st.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for Quote: {0}", JsonConvert.SerializeObject(QuoteBookingModelsList, Newtonsoft.Json.Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, QuoteBookingModelsList);
            }
            catch (SLib.TDData.Core.TDDBException ex)
            {
                return InternalError(null, ex);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && st.LogReadRequests)
                    m_Log.Error("Could not get Quote", ex);

                return InternalError("Could not get Quote", ex);
            }
        }

    }
}
