/*
 * Updates a push-notification subscription from a POSTed body. Post rejects a null body or an
 * empty api key, then UpdatePushNotification turns each subscription level description into its id
 * by looking it up in the full list from DataProvider.GetSubscriptionLevelList. The ids are packed
 * into one tilde-delimited string on the same model before DataProvider.UpdatePushNotification is
 * called. The reply is just the text Success.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class PushNotificationController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // POST api/PushNotification
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody]PushNotificationBodyModel pushNotificationBody)
        {
            try
            {
                if (pushNotificationBody == null)
                    return InvalidParameterValue("Invalid or empty UpdateNotification");
                if (pushNotificationBody.BookingApiKey == null ||
                    pushNotificationBody.BookingApiKey.Length == 0)
                    return InvalidParameterValue("Invalid or empty api key");

                // do your (async) work here
                return await UpdatePushNotification(pushNotificationBody);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> UpdatePushNotification(
         PushNotificationBodyModel pushNotificationBody)
        {
            try
            {
                m_Log.DebugFormat("Update Notification... {0}", GetUserAgent(null));
                Settings tdSettings = Settings.Instance;
                if (m_Log.IsDebugEnabled && tdSettings.LogSaveRequests && tdSettings.LogDetailed)
                    m_Log.DebugFormat("Update notification: {0}", JsonConvert.SerializeObject(pushNotificationBody, Formatting.Indented));

                List<SubscriptionLevelModel> subscriptionLevelModel = await DataProvider.GetSubscriptionLevelList();
                List<long?> levelIds = new List<long?>();
                // A null SubscriptionLevel list throws here and ends as an internal error, while
                // an empty list produces the string ~~.
                foreach (var subscriptionLevel in pushNotificationBody.SubscriptionLevel)
                {
                    // Descriptions are matched with exact, case-sensitive string equality, and
                    // Find returns the first match, so duplicate descriptions resolve to the
                    // earliest one.
                    long? subscriptionLevelId = subscriptionLevelModel.Find(s => s.Description == subscriptionLevel)?.Id;
                    // One unknown description rejects the whole request before anything is saved.
                    if (subscriptionLevelId == null)
                        return InvalidParameterValue("Invalid subscription level");
                    levelIds.Add(subscriptionLevelId);
                }

                // Example: ids 3 and 7 give ~3~7~, so every id, the first and last included, sits
                // between two tildes.
                pushNotificationBody.DelimitedSubscriptionLevelIds =
                    $"~{string.Join("~", levelIds)}~";

                var pushNotificationModel = await DataProvider.UpdatePushNotification(pushNotificationBody);
                // The provider's result only carries the fixed Success text; a null return would
                // throw here and be reported as an internal error.
                pushNotificationModel.Result = "Success";

                // return the result
                return Request.CreateResponse(HttpStatusCode.OK, pushNotificationModel.Result);

            }
            catch (Exception try_ex)
            {
                return InternalError("Could not update notification", try_ex);
            }
            finally
            {
                // Runs on every exit, including the invalid level return and errors, so this
                // message does not show that the update succeeded.
                m_Log.Debug("... Notification updated");
            }
        }
    }
}
