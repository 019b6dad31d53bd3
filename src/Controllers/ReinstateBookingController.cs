/*
 * Reinstates a booking through an HTTP POST. Post rejects a missing body or an empty API key with
 * an invalid-parameter response. UpdateBookingStatus then builds a status-update model and passes
 * it to the data provider. The reply echoes the booking id with the Message and IsSuccess values
 * read off that model after the provider call. Both methods turn exceptions into internal-error
 * responses.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Reinstate provisional booking.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class ReinstateBookingController : BaseController
    {
        /// <summary>
        /// Logger named after the declaring class, which is found by reflection; it is static, so
        /// every request to this controller shares it.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, null);

        /// <summary>
        /// Reinstate provisional booking.
        /// </summary>
        /// <param name="reinstateBookingModel">Data containing booking id and API key.</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] ReinstateBookingModel reinstateBookingModel)
        {
            try
            {
                // The null check has to run before the key check, because reading BookingApiKey on
                // a null model would throw.
                if (reinstateBookingModel == null)
                {
                    return InvalidParameterValue($"Invalid or empty reinstateBookingModel");
                }

                if (string.IsNullOrEmpty(reinstateBookingModel.BookingApiKey))
                {
                    return InvalidParameterValue($"Invalid or empty api key");
                }

                return await UpdateBookingStatus(reinstateBookingModel);
            }
            catch (Exception ex)
            {
                // Mostly reached by faults in the checks above, since UpdateBookingStatus catches
                // its own exceptions.
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateBookingStatus(ReinstateBookingModel reinstateBookingModel)
        {
            try
            {
                m_Log.DebugFormat("Reinstating Booking... {0}", GetUserAgent());

                Settings instance = Settings.Instance;
                // All three conditions must hold, and IsDebugEnabled is tested first so the model
                // is only serialized when debug output is on.
                if (m_Log.IsDebugEnabled && instance.LogSaveRequests && instance.LogDetailed)
                {
                    m_Log.DebugFormat(" Reinstate Booking {0}",
                        Newtonsoft.Json.JsonConvert.SerializeObject(reinstateBookingModel, Newtonsoft.Json.Formatting.Indented));
                }

                // Sets status id 1 stamped with the server's local time, and clears the vehicle
                // and chauffeur references.
                UpdateBookingStatusModel updateBookingStatusModel = new UpdateBookingStatusModel
                {
                    BookingId = reinstateBookingModel.BookingId,
                    BookingStatusId = 1,
                    BookingStatusDate = DateTime.Now,
                    BookingApiKey = reinstateBookingModel.BookingApiKey,
                    BookingRefVehicle = null,
                    BookingRefChauffeur = null, 
                };

                 await DataProvider.UpdateBookingStatus(updateBookingStatusModel);

                // Message and IsSuccess are read after the await, so the reply carries whatever
                // the data provider left on the model; the HTTP status is 200 even when IsSuccess
                // is false.
                var result = new
                {
                    BookingId = reinstateBookingModel.BookingId,
                    updateBookingStatusModel.Message,
                    updateBookingStatusModel.IsSuccess
                };
                return this.Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {

                return InternalError("Could not Reinstate Booking", ex);
            }
            finally
            {
            }
        }
    }
}
