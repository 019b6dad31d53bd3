/*
 * Exposes a POST endpoint that changes the pickup time of an existing booking. Post checks that
 * the body is present, that the booking is named by id or number, and that a booking API key is
 * given. It then calls UpdateBookingPickupTime, which may log the request and hands the model
 * unchanged to the data provider. It replies 200 with the text "Success" unless the provider
 * throws, which gives an InternalError.
 */
namespace JalneNia.CustomerBookingAPI.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Web.Http;

    using Models;
    using SLib.Logger;

    using Newtonsoft.Json;

    using JalneNia.CustomerBookingAPI.Filters;

    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class UpdateBookingPickupTimeController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingPickupTimeModel bookingPickupTimeModel)
        {
            try
            {
                if (bookingPickupTimeModel == null)
                {
                    return this.InvalidParameterValue("Invalid or empty booking pickup time data.");
                }
                // Either a positive BookingId or a non-empty BookingNumber is enough. For example,
                // BookingId 0 with BookingNumber "A1" passes, and BookingId 5 passes whatever the
                // number is.
                if (bookingPickupTimeModel.BookingId <= 0)
                {
                    if (String.IsNullOrEmpty(bookingPickupTimeModel.BookingNumber))
                        return this.InvalidParameterValue("Invalid booking id or booking number.");
                }
                // Only null or zero-length keys are refused, so a key of spaces gets through.
                if (bookingPickupTimeModel.BookingApiKey == null || bookingPickupTimeModel.BookingApiKey.Length == 0)
                {
                    return this.InvalidParameterValue("Invalid or empty api key");
                }

                return await this.UpdateBookingPickupTime(bookingPickupTimeModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateBookingPickupTime(BookingPickupTimeModel bookingPickupTimeModel)
        {
            m_Log.DebugFormat("update booking pickup time... {0}", this.GetUserAgent());

            try
            {
                var settings = Settings.Instance;
                // The request is logged before the update, so it appears in the log even when the
                // update then fails.
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("update booking pickup time: {0}", JsonConvert.SerializeObject(bookingPickupTimeModel, Formatting.Indented));
                }

                // The provider's result is not inspected. Success is assumed unless an exception
                // is thrown.
                await BaseController.DataProvider.UpdateBookingPickupTime(bookingPickupTimeModel).ConfigureAwait(false);

                return this.Request.CreateResponse(HttpStatusCode.OK, "Success");
            }
            catch (Exception ex)
            {
                return InternalError("Update Fail: Could not update booking pickup time.", ex);
            }
            finally
            {
                m_Log.Debug("... Booking pickup time updated.");
            }
        }
    }
}
