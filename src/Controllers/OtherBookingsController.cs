/*
 * Returns a page of other bookings for the posted booking dates. Post checks the body, its
 * BookingDates, NoOfBookings and BookingApiKey in that order, answering with an invalid-parameter
 * response on the first failure. It then calls GetOtherBookings, which fills in a default page,
 * passes the model to DataProvider.GetOtherBookings and returns the list with status 200. An
 * invalid API key reported by the data layer gets a fixed error body instead of the generic one.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class OtherBookingsController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // with Api key
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] OtherBookingsBodyModel otherBookingsBodyModel)
        {
            try
            {

                if (otherBookingsBodyModel == null)
                    return InvalidParameterValue("Invalid or empty BookingInformation");
                if (otherBookingsBodyModel.BookingDates == null || otherBookingsBodyModel.BookingDates.Length == 0)
                    return InvalidParameterValue("Invalid or empty BookingDates");
                // Only a count of exactly zero is rejected here; this check lets negative values
                // through.
                if (otherBookingsBodyModel.NoOfBookings == 0)
                    return InvalidParameterValue("Invalid No. of bookings");
                if (otherBookingsBodyModel.BookingApiKey == null || otherBookingsBodyModel.BookingApiKey.Length == 0)
                    return InvalidParameterValue("Invalid or empty api key");
                return await GetOtherBookings(otherBookingsBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        //==========================================================================================================
        private async Task<HttpResponseMessage> GetOtherBookings(OtherBookingsBodyModel otherBookingsBodyModel)
        {
            Settings st = Settings.Instance;
            if (m_Log.IsDebugEnabled && st.LogReadRequests)
                m_Log.DebugFormat("GetOtherBookings");

            try
            {

                // Page 0 is treated as the first page, and the value is written back into the
                // request model, so the data provider receives page 1 instead of 0.
                if (otherBookingsBodyModel.Page == 0)
                    otherBookingsBodyModel.Page = 1;

                List<BookingModel> otherBookingsList = await DataProvider.GetOtherBookings(otherBookingsBodyModel);

                if (m_Log.IsDebugEnabled && st.LogReadRequests && st.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for other bookings: {0}", JsonConvert.SerializeObject(otherBookingsList, Newtonsoft.Json.Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, otherBookingsList);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && st.LogReadRequests)
                    m_Log.Error("Could not get other bookings.", ex);

                // The match is a case-sensitive substring search on the exception message, so this
                // branch runs only when the data layer's message contains "Invalid API key."
                // exactly. The response still uses status 500 but carries a fixed message pair
                // instead of the exception's own text.
                if (ex.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { Message = "Could not get other bookings.", ExceptionMessage = "Invalid API Key." });
                }

                return InternalError("Could not get other bookings.", ex);
            }

        }

    }
}
