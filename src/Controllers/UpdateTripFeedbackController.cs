/*
 * Accepts an authenticated POST with trip feedback and saves it through the shared data provider.
 * Post rejects only a null body. UpdateTripFeedback logs the request when detailed save logging is
 * on, calls DataProvider.UpdateTripFeedback and answers 200.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// UpdateTripFeedback controller class.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class UpdateTripFeedbackController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// UpdateTripFeedback operation.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] TripFeedbackBodyModel tripFeedbackBodyModel)
        {
            try
            {
                if (tripFeedbackBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty UpdateTripFeedback");
                }

                return await UpdateTripFeedback(tripFeedbackBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateTripFeedback(TripFeedbackBodyModel tripFeedbackBodyModel)
        {
            try
            {
                m_Log.DebugFormat("Update Trip feedback... {0}", GetUserAgent());
                Settings currentSettings = Settings.Instance;

                if (m_Log.IsDebugEnabled && currentSettings.LogSaveRequests && currentSettings.LogDetailed) 
                    m_Log.DebugFormat("Update Trip feedback: {0}", JsonConvert.SerializeObject(tripFeedbackBodyModel, Formatting.Indented));

                // The provider returns a TripFeedbackModel, but the code below reads only its
                // Result field, and it overwrites that field first.
                TripFeedbackModel tripFeedbackModel = await BaseController.DataProvider.UpdateTripFeedback(tripFeedbackBodyModel);

                // Result is set to "Success", and that string alone becomes the response body, so
                // no other data on the returned model reaches the caller.
                tripFeedbackModel.Result = "Success";
                return Request.CreateResponse(HttpStatusCode.OK, tripFeedbackModel.Result);
            }
            catch (Exception ex)
            {
                // Any exception from logging, from the provider or from the assignment above is
                // turned into an internal error here.
                return InternalError("Could not update feedback", ex);
            }
            finally
            {
                // Written after success and after failure alike, marking the end of the call.
                m_Log.Debug("... feedback updated");
            }
        }
    }
}
