/*
 * Serves authenticated HTTPS POST requests that read notification messages for a given booking API
 * key. Post refuses a missing body or a null or empty BookingApiKey, then hands the whole model to
 * GetMessage. GetMessage asks DataProvider for the matching message list and returns it with
 * status 200. Both methods turn exceptions into InternalError responses, and GetMessage also logs
 * the failure when read-request logging is on.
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
    /// <summary>
    /// Controller interface to read notification messages. 
    /// </summary>
    [Authorize] //Needed to avoid annonymous access
    [ForceHttps]
    [CompressContent]
    public class ReadNotificationMessageController : BaseController
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILogWrapper m_Log =
         LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// POST method which accepts PushNotificationMessageBodyModel and returns IList(MessageListModel)
        /// </summary>
        /// <param name="messageBodyModel"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] PushNotificationMessageBodyModel messageBodyModel)
        {
            try
            {
                if (messageBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty NotificationInformation");
                }
                // Null and zero length are rejected here; a key made only of spaces passes this
                // check and is sent on to the data provider as it is.
                if (messageBodyModel.BookingApiKey == null || messageBodyModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                // Only the body and its key are checked; the rest of the model goes to
                // DataProvider.GetMessage as received.
                return await GetMessage(messageBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetMessage(PushNotificationMessageBodyModel messageBodyModel)
        {
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests )
            {
                m_Log.DebugFormat("GetMessage");
            }
            try
            {

                IList<MessageListModel> result = await DataProvider.GetMessage(messageBodyModel);
                
                // The indented JSON dump of the result is built only when the debug level,
                // LogReadRequests and LogDetailed all hold.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for Message: {0}", JsonConvert.SerializeObject(result,
                        Formatting.Indented));
                }
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get message", ex);
                }
              // Unlike the catch in Post, this one supplies a message to InternalError.
              return InternalError("Could not get message", ex);
            }

        }

    }
}
