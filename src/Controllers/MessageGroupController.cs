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
  ///  Represents the API controller for all message group availiable in the system.
  /// </summary>
  [ForceHttps]
  [Authorize]
  [CompressContent]
  public class MessageGroupController : BaseController
  {

    /// <summary>
    /// Log instance.
    /// </summary>
    private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Entry controller for MessageGroups.
    /// </summary>
    /// <returns>Sample message.</returns>
    public async Task<HttpResponseMessage> Get()
    {
      // Web API binds this action to HTTP GET because its name starts with Get. Any exception
      // escaping GetMessageGroup becomes an internal error without a custom message.
      try
      {
        // Process the request and return the result.
        return await GetMessageGroup();
      }
      catch (Exception ex)
      {
        return InternalError(null, ex);
      }
    }

    /// <summary>
    /// Display all message groups in Push Notification.
    /// </summary>
    /// <returns>List of message group.</returns>
    private async Task<HttpResponseMessage> GetMessageGroup()
    {
      Settings instance = Settings.Instance;

      if (m_Log.IsDebugEnabled && instance.LogReadRequests)
      {
        m_Log.DebugFormat("GetPort");
      }

      HttpResponseMessage response;

      try
      {
        var allMessageGroups = await DataProvider.GetMessageGroupList();

        // The whole group list is serialized only when detailed logging is on as well.
        if (m_Log.IsDebugEnabled && instance.LogReadRequests && instance.LogDetailed)
        {
          m_Log.DebugFormat("<== GetRequests result for Message Group: {0}",JsonConvert.SerializeObject(allMessageGroups, Formatting.Indented),false);
        }

        response = Request.CreateResponse(HttpStatusCode.OK, allMessageGroups);
      }
      catch (System.Exception ex)
      {
        // With LogReadRequests off, errors are not logged here even when error logging is enabled.
        if (m_Log.IsErrorEnabled && instance.LogReadRequests)
        {
          m_Log.Error("Could not get message group", ex);
        }

        response = InternalError("Could not get message group", ex);
      }
      return response;

    }
  }
}
