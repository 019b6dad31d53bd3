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
  /// Represents the API controller for all vehile group by field location
  /// </summary>
  [ForceHttps]
  [Authorize]
  [CompressContent]
  public class VehiclesByPortController : BaseController
  {
    /// <summary>
    /// Log instance.
    /// </summary>
    private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Entry controller for vehiles by field.
    /// </summary>
    /// <param name="portBodyModel">Sample body model.</param>
    /// <returns>Sample message.</returns>
    [HttpPost]
    public async Task<HttpResponseMessage> Post([FromBody] PortBodyModel portBodyModel)
    {
      // Exceptions that GetVehiclesByPort does not catch are turned into an internal error with no
      // custom message.
      try
      {
        // Check if parameter is null or not.
        if (portBodyModel == null)
        {
          // A missing or unparsable body binds to null and is rejected here, before any data
          // access.
          return InvalidParameterValue("Invalid or empty portBodyModel");
        }
        // Process the request and return the result.
        return await GetVehiclesByPort(portBodyModel);
      }
      catch (Exception ex)
      {
       return InternalError(null, ex);
      }
    }

    /// <summary>
    /// Gets all details of the vehicle group by other fields.
    /// </summary>
    /// <returns>List of field.</returns>
    private async Task<HttpResponseMessage> GetVehiclesByPort(PortBodyModel portBodyModel)
    {
      Settings instance = Settings.Instance;

      if (m_Log.IsDebugEnabled && instance.LogReadRequests)
      {
        m_Log.DebugFormat("GetVehiclesByPort");
      }

      HttpResponseMessage response;

      try
      {
        // The whole model is handed to the data provider. Its fields are not checked here.
        var allVehiclesByPort = await DataProvider.GetVehiclesByPort(portBodyModel);

        // The vehicle list is serialized only when detailed logging is also enabled.
        if (m_Log.IsDebugEnabled && instance.LogReadRequests && instance.LogDetailed)
        {
          m_Log.DebugFormat("<== Get vehicles by port. {0}", JsonConvert.SerializeObject(allVehiclesByPort, Formatting.Indented), false);
        }

        response = Request.CreateResponse(HttpStatusCode.OK, allVehiclesByPort);
      }
      catch (System.Exception ex)
      {
        // Failures are logged only when LogReadRequests is on. Either way, the response carries
        // the error.
        if (m_Log.IsErrorEnabled && instance.LogReadRequests)
        {
          m_Log.Error("Could not get vehicles by port.", ex);
        }

        response = InternalError("Could not get vehicles by port.", ex);
      }
      return response;

    }

  }
}
