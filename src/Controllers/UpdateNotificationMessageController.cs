/*
 * Exposes a POST endpoint that takes a batch of push notification messages and updates each
 * through the data provider. Post checks every element before any update is made, so one bad
 * element rejects the whole batch. UpdateMessage then processes the messages one at a time, in
 * list order. It keeps only those results that came back with a positive id and returns that list
 * with 200.
 */
namespace JalneNia.CustomerBookingAPI.Controllers
{
    using System;
    using System.Collections.Generic;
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
    public class UpdateNotificationMessageController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] List<PushNotificationMessageBodyModel> messageBodyModelList)
        {
            try
            {
                // A null list makes this loop throw, and the catch below turns that into an
                // InternalError, not an invalid-parameter reply. An empty list passes and yields
                // an empty result list.
                foreach (var messageBody in messageBodyModelList)
                {
                    if (messageBody == null)
                    {
                        return this.InvalidParameterValue("Invalid or empty MessageBody");
                    }
                    if (messageBody.BookingApiKey == null || messageBody.BookingApiKey.Length == 0)
                    {
                        return this.InvalidParameterValue("Invalid or empty api key");
                    }
                }

                return await this.UpdateMessage(messageBodyModelList);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdateMessage(List<PushNotificationMessageBodyModel> messageBodyModelList)
        {
            m_Log.DebugFormat("Update Message... {0}", this.GetUserAgent());

            try
            {
                List<PushNotificationMessageModel> listMessageModel = new List<PushNotificationMessageModel>();
                // Updates are awaited one after another. If one throws partway through, the
                // earlier ones have already been applied, yet the whole request answers with an
                // InternalError.
                foreach (var messageBody in messageBodyModelList)
                {
                    var settings = Settings.Instance;
                    if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                    {
                        m_Log.DebugFormat("Update message: {0}", JsonConvert.SerializeObject(messageBody, Formatting.Indented));
                    }

                    var resultMessage = await BaseController.DataProvider.UpdateMessage(messageBody).ConfigureAwait(false);
                    // Results with a null or non-positive Id are dropped silently. For example,
                    // three messages where the second comes back with Id 0 give a response list of
                    // two.
                    if (resultMessage.Id != null && resultMessage.Id > 0)
                        listMessageModel.Add(resultMessage);
                }

                return this.Request.CreateResponse(HttpStatusCode.OK, listMessageModel);
            }
            catch (Exception ex)
            {
                return InternalError("Could not update message", ex);
            }
            finally
            {
                m_Log.Debug("... Message updated");
            }
        }
    }
}
