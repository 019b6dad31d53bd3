/*
 * Serves a POST that prices a booking from latitude and longitude stops. Post requires a body and
 * a non-empty BookingApiKey. GetQuote then asks DataProvider.GetBookingPriceByLatLngStop for the
 * quotes, logs them under the shared Settings flags, and returns them with 200. TDDBException
 * database errors and all other exceptions are answered in different ways.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;


using SLib.Logger;
using System.Reflection;
using JalneNia.CommonClasses;

using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Models.BodyModels;
using JalneNia.CustomerBookingAPI.Filters;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;


namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetQuoteByLatLngController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Returns quote for booking
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] GetQuoteByLatLngRequestModel QuoteBookingModel)
        {
            try
            {
                if (QuoteBookingModel == null)
                {
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                }

                // A null key and a zero-length key are treated alike, but a key made only of
                // spaces passes.
                if (QuoteBookingModel.BookingApiKey == null || QuoteBookingModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await GetQuote(QuoteBookingModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        /// <summary>
        /// Settings.Instance is read once per request, and its flags control both the debug and the
        /// error logging below.
        /// </summary>
        private async Task<HttpResponseMessage> GetQuote(GetQuoteByLatLngRequestModel QuoteBookingModel)
        {
            Settings gs = Settings.Instance;


            if (m_Log.IsDebugEnabled && gs.LogReadRequests)
            {
                m_Log.DebugFormat("GetQuoteByLatLng");
            }

            try
            {
                // The whole QuoteModel list is sent back unchanged in the 200 response.
                List<QuoteModel> quoteResults = await DataProvider.GetBookingPriceByLatLngStop(QuoteBookingModel);

                if (m_Log.IsDebugEnabled && gs.LogReadRequests)
                {
                    if (gs.LogDetailed)
                    {

                        m_Log.DebugFormat("<== GetRequests result for GetQuoteByLatLng: {0}", JsonConvert.SerializeObject(quoteResults, Formatting.Indented), false);
                    }
                }


                return Request.CreateResponse<List<QuoteModel>>(HttpStatusCode.OK, quoteResults);

            }
            catch (SLib.TDData.Core.TDDBException tdDBEx)
            {
                // This catch must stay above the general one. A TDDBException is answered through
                // InternalError with no message and is not logged here.
                return InternalError(null, tdDBEx);
            }
            catch (Exception ex)
            {
                // Every other exception is logged when the flags allow and then reported with a
                // fixed message.
                if (m_Log.IsErrorEnabled && gs.LogReadRequests)
                {
                    m_Log.Error("Could not get Quote by Lat Lng", ex);
                }

                return InternalError("Could not get Quote by Lat Lng", ex);
            }
        }
    }
}
