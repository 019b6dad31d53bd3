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
  /// Represents the API controller for get push notification message.
  /// </summary>
  [ForceHttps]
  [CompressContent]
  public class GetAllPushNotificationMessageController : BaseController
  {

    /// <summary>
    /// Log instance.
    /// </summary>
    private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Entry controller for Get all push notification message.
    /// </summary>
    /// <param name="messageBodyModel">Sample body model.</param>
    /// <returns>Sample message.</returns>
    [HttpPost]
    public async Task<HttpResponseMessage> Post([FromBody] PushNotificationMessageBodyModel messageBodyModel)
    {

      // Anything thrown outside the inner handler, such as while reading settings or logging, ends
      // up here as an internal error with no custom message.
      try
      {
        // Check if parameter is null or not.
        if (messageBodyModel == null)
        {
          // A missing or unparsable body binds to null. Rejecting it here keeps FromDate from
          // being read on a null model.
          return InvalidParameterValue("Invalid or empty NotificationInformation");
        }
        // Process the request and return the result.
        return await GetAllNotificationMessage(messageBodyModel);
      }
      catch (Exception ex)
      {
        return InternalError(null, ex);
      }
    }



    /// <summary>
    /// Get all details of the push notification message.
    /// </summary>
    /// <param name="messageBodyModel">Filter the message based on date.</param>
    /// <returns>List of notification message.</returns>
    private async Task<HttpResponseMessage> GetAllNotificationMessage(PushNotificationMessageBodyModel messageBodyModel)
    {
      Settings instance = Settings.Instance;

      if (m_Log.IsDebugEnabled && instance.LogReadRequests)
      {
        m_Log.DebugFormat("GetAllNotificationMessage");
      }

      HttpResponseMessage response;

      try
      {
        var allNotificationMessage = await DataProvider.GetAllNotificationMessage(messageBodyModel.FromDate);

        // The full result is serialized only when detailed logging is also on, so the cost of
        // building indented JSON is paid only for detailed debug output.
        if (m_Log.IsDebugEnabled && instance.LogReadRequests && instance.LogDetailed)
        {
          m_Log.DebugFormat("<== GetRequests result for AllNotificationMessage: {0}",JsonConvert.SerializeObject(allNotificationMessage, Formatting.Indented),false);
        }

        response = Request.CreateResponse(HttpStatusCode.OK, allNotificationMessage);
      }
      catch (System.Exception ex)
      {
        // Error logging is also gated by LogReadRequests, so with that setting off nothing is
        // logged at this point.
        if (m_Log.IsErrorEnabled && instance.LogReadRequests)
        {
          m_Log.Error("Could not get AllNotificationMessage", ex);
        }

        response = InternalError("Could not get AllNotificationMessage", ex);
      }
      return response;
    }
  }
}
