/*
 * Accepts a booking by POST, rejects it with 400 when the body is missing, the booking key is
 * empty or the point list lacks a pickup or a drop-off, and otherwise passes it to the shared data
 * provider and answers with the booking's Id. Any exception along the way becomes a 500 reply, so
 * a caller always gets a response object back.
 */
using SLib.Logger;
using SLib.TDData;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class BookingController : BaseController
    {
        #region Class Variables

        /// <summary>
        /// Logger named after this controller's type.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public API
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingModel saveBookingModel)
        {
            try
            {
                if (saveBookingModel == null)
                {
                    return InvalidParameterValue("Invalid or empty saveBookingModel");
                }

                // A null key and a zero-length key are both rejected.
                if (saveBookingModel.BookingApiKey == null || saveBookingModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                if (InvalidBookingPointList(saveBookingModel.BookingPointList))
                {
                    return InvalidParameterValue("Invalid or empty Booking Point List");
                }

                // Reached only after all three checks have passed.
                return await SaveBooking(saveBookingModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SaveBooking(BookingModel saveBookingModel)
        {
            try
            {
                m_Log.DebugFormat(("Saving booking ... {0}"), GetUserAgent());
                var settings = Settings.Instance;
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    // The model is copied into a JObject so the key can be masked in the log
                    // without altering the model that gets saved.
                    var loggedModel = JObject.FromObject(saveBookingModel);
                    if (loggedModel["BookingApiKey"] != null)
                    {
                        loggedModel["BookingApiKey"] = "***";
                    }
                    m_Log.DebugFormat(" Save Booking {0}", loggedModel.ToString(Formatting.Indented));
                }

                await DataProvider.SaveBooking(saveBookingModel);

                // The Id is read from the model after the save call has completed.
                return Request.CreateResponse(HttpStatusCode.OK, saveBookingModel.Id);
            }
            catch (Exception ex)
            {
                return InternalError("Could not save booking", ex);
            }
            finally
            {
                // Runs whether the save succeeded or failed.
                m_Log.Debug("... Saving Booking");
            }
        }

        private bool InvalidBookingPointList(System.Collections.Generic.List<BookingPointModel> bookingPointList)
        {
            if (bookingPointList == null)
            {
                return true;
            }

            // Only the first point of each type is looked at, so extra pickups or drop-offs do not
            // fail the check.
            var pickup = bookingPointList.FirstOrDefault(bp => bp.RefBookingPointType == 1);//pickup ==1
            var dropOff = bookingPointList.FirstOrDefault(bp => bp.RefBookingPointType == 2); //dropOff==2

            // True means invalid: a list holding types 1 and 3 has no drop-off and is rejected,
            // and so is an empty list.
            return !(pickup != null && dropOff != null);
        }

        #endregion
    }
}
