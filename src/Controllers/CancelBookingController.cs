/*
 * Accepts a posted booking cancellation, checks that the body, its API key and its booking id are
 * present, then passes the model to the data provider to store the booking status. Each failed
 * check returns an InvalidParameterValue response before any data access. A successful save
 * returns 200 with the model's CancelNumber. Exceptions in either method become InternalError
 * responses.
 */
using Newtonsoft.Json;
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
    public class CancelBookingController : BaseController
    {
        #region Private Variables

        /// <summary>
        /// One logger per class, keyed by the declaring type found through reflection when the
        /// static field is initialised.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion


        [HttpPost]
        public async Task<System.Net.Http.HttpResponseMessage> Post([FromBody]Models.CancelBookingModel cancelBookingModel)
        {
            try
            {
                if (cancelBookingModel == null)
                {
                    return InvalidParameterValue("Invalid or empty cancelBookingModel");
                }
                // A null key and a zero-length key are both rejected.
                if (cancelBookingModel.BookingApiKey == null || cancelBookingModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }
                // BookingId is nullable, so a body without the field binds but stops here.
                if (!cancelBookingModel.BookingId.HasValue)
                {
                    return InvalidParameterValue("Empty BookingId");
                }
              



                return await SaveBookingStatus(cancelBookingModel);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        private async Task<System.Net.Http.HttpResponseMessage> SaveBookingStatus(Models.CancelBookingModel cancelBookingModel)
        {
            try
            {
                                m_Log.DebugFormat("Saving BookingStatus... {0}", GetUserAgent());

                var settings = Settings.Instance;
                // The whole model is written as indented JSON only when debug logging and both the
                // save-request and detailed logging settings are on.
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                               m_Log.DebugFormat(" Cancel Booking {0}", JsonConvert.SerializeObject(cancelBookingModel, Formatting.Indented));
                }
                await DataProvider.SaveBookingStatus(cancelBookingModel);

                // CancelNumber is read from the model after the provider call completes.
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, cancelBookingModel.CancelNumber);
            }
            catch (Exception e)
            {
                return this.InternalError("Could not Cancel Booking", e);
            }
        }

        
    }
}
