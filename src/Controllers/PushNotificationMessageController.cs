/*
 * Stores a push-notification message sent by POST and answers with the new message's id. Post
 * checks for a body and a non-empty api key, then CreateMessage logs the request when detailed
 * save logging is on. It passes the body unchanged to DataProvider.CreateMessage. Failures are
 * turned into error responses through the shared base-class helpers.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.Filters;
using SLib.Logger;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class PushNotificationMessageController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        // POST api/PushNotificationMessage
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody]PushNotificationMessageBodyModel messageBodyModel)
        {
            try
            {
                if (messageBodyModel == null)
                    return InvalidParameterValue("Invalid or empty MessageBody");
                if (messageBodyModel.BookingApiKey == null ||
                    messageBodyModel.BookingApiKey.Length == 0)
                    return InvalidParameterValue("Invalid or empty api key");

                // do your (async) work here
                return await CreateMessage(messageBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> CreateMessage(
            PushNotificationMessageBodyModel messageBodyModel)
        {
            try
            {
                // Logs on every call, without the IsDebugEnabled and settings checks that guard
                // the detailed body dump below.
                m_Log.DebugFormat("Create Message... {0}", GetUserAgent(null));
                Settings tdSettings = Settings.Instance;
                if (m_Log.IsDebugEnabled && tdSettings.LogSaveRequests && tdSettings.LogDetailed)
                    m_Log.DebugFormat("Create message: {0}", JsonConvert.SerializeObject(messageBodyModel, Formatting.Indented));

                // Only the Id of the result goes back to the client; a null result throws on the
                // Id access and is reported as an internal error.
                var messageModel = await DataProvider.CreateMessage(messageBodyModel);

                // return the message id
                return Request.CreateResponse(
                    HttpStatusCode.OK,
                    messageModel.Id);

            }
            catch (Exception try_ex)
            {
                return InternalError("Could not create message", try_ex);
            }
            finally
            {
                // Written in every case, including failures caught above.
                m_Log.Debug("... Message created");
            }
        }
    }
}
