/*
 * Serves an authorized GET that returns the push notification status list from DataProvider as an
 * HTTP 200 response. Get hands off to GetPushNotificationStatus, which fetches the list, logs it
 * as indented JSON only when detailed read logging is on, and turns any failure into an
 * InternalError response.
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
  /// Represents the API controller for all push notification status in the system.
  /// </summary>
  [ForceHttps]
  [Authorize]
  [CompressContent]
  public class PushNotificationStatusController : BaseController
  {
    /// <summary>
    /// Log instance.
    /// </summary>
    private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Entry controller for PushNotificationStatus.
    /// </summary>
    /// <returns>Sample message.</returns>
    public async Task<HttpResponseMessage> Get()
    {
      try
      {
        return await GetPushNotificationStatus();
      }
      catch (Exception ex)
      {
        // Covers anything thrown outside the inner handler; null means InternalError gets no
        // custom message.
        return InternalError(null, ex);
      }
    }

    /// <summary>
    /// Gets all push notification with all statuses.
    /// </summary>
    /// <returns>List</returns>
    private async Task<HttpResponseMessage> GetPushNotificationStatus()
    {
      Settings instance = Settings.Instance;

      if (m_Log.IsDebugEnabled && instance.LogReadRequests)
      {
        m_Log.DebugFormat("GetPort");
      }

      HttpResponseMessage response;

      try
      {
        var allPushStatus = await DataProvider.GetPushNotificationStatusList();

        // Serializing the whole list is costly, so it runs only when debug, read-request and
        // detailed logging are all enabled.
        if (m_Log.IsDebugEnabled && instance.LogReadRequests && instance.LogDetailed)
        {
          m_Log.DebugFormat("<== GetRequests result for Push Notification Status. {0}",JsonConvert.SerializeObject(allPushStatus, Formatting.Indented),false);
        }

        response = Request.CreateResponse(HttpStatusCode.OK, allPushStatus);
      }
      catch (System.Exception ex)
      {
        if (m_Log.IsErrorEnabled && instance.LogReadRequests)
        {
          m_Log.Error("Could not get Push Notification Status", ex);
        }

        // The error response is built even when the error was not logged, because logging also
        // depends on LogReadRequests.
        response = InternalError("Could not get Push Notification Status", ex);
      }
      return response;
    }

  }
}
