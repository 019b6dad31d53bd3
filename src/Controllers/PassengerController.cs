using System;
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
  /// Represents the API controller for all passengers.
  /// </summary>
  [ForceHttps]
  [CompressContent]
  [Authorize]
  public class PassengerController : BaseController
  {
    /// <summary>
    /// Log instance.
    /// </summary>
    private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Entry controller for Passenger.
    /// </summary>
    /// <param name="passengerBodyModel">Sample body model.</param>
    /// <returns>Sample message.</returns>
    public async Task<HttpResponseMessage> Post([FromBody] PassengerBodyModel passengerBodyModel)
    {
      // Web API binds this action to HTTP POST because its name starts with Post. There is no null
      // check, so a missing body is passed on to the data provider as null.
      try
      {
        // Process the request and return the result.
        return await GetPassenger(passengerBodyModel);
      }
      catch (Exception ex)
      {
        return InternalError(null, ex);
      }
    }

    /// <summary>
    /// Get All Passengers for the selected port and date  
    /// </summary>
    /// <param name="passengerBodyModel">Model which contains port Id and scheduled date</param>
    private async Task<HttpResponseMessage> GetPassenger(PassengerBodyModel passengerBodyModel)
    {
      Settings instance = Settings.Instance;

      if (m_Log.IsDebugEnabled && instance.LogReadRequests)
      {
        m_Log.DebugFormat("GetPassenger");
      }

      HttpResponseMessage response;

      try
      {
        var allPassengers = await DataProvider.GetPassenger(passengerBodyModel);

        // The whole passenger list is serialized only when all three logging flags allow it.
        if (m_Log.IsDebugEnabled && instance.LogReadRequests && instance.LogDetailed)
        {
          m_Log.DebugFormat("<== GetRequests result for passengers: {0}", JsonConvert.SerializeObject(allPassengers, Formatting.Indented), false);
        }

        response = Request.CreateResponse(HttpStatusCode.OK, allPassengers);
      }
      catch (System.Exception ex)
      {
        if (m_Log.IsErrorEnabled && instance.LogReadRequests)
        {
          m_Log.Error("Could not get pessangers.", ex);
        }
        // This matches the exception message text exactly and case-sensitively. If the wording
        // changes, this branch stops firing and the generic internal error is returned instead.
        if (ex.Message.Contains("Invalid API key."))
        {
          // The status is still 500, but the body carries a fixed Message and Error pair instead
          // of going through InternalError with the exception.
          response = Request.CreateResponse(HttpStatusCode.InternalServerError, new { Message = "Could not get pessangers.", Error = "Invalid API Key." });
        }
        else
        {
          response = InternalError("Could not get pessangers.", ex);
        }
      }
      return response;
    }
  }
}
