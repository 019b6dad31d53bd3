/*
 * Returns the flight list from DataProvider over both GET and POST. Both actions call GetFlight:
 * GET passes no body model and POST passes the posted one. GetFlight wraps the list in a 200
 * response, or logs the failure and returns an internal error.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
	[ForceHttps]
	[Authorize]
	[CompressContent]
	public class FlightController : BaseController
	{
		#region Fields

		private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Get

		public async Task<HttpResponseMessage> Get()
		{
			try
			{
				return await GetFlight();
			}
			catch (Exception ex)
			{
				return InternalError(null, ex);
			}
		}
		#endregion

		#region Post

		public async Task<HttpResponseMessage> Post([FromBody] FlightBodyModel flightBodyModel)
		{
			try
			{
				// No null check is made, so a POST with no body reaches GetFlightList with null,
				// the same argument GET sends.
				return await GetFlight(flightBodyModel);
			}
			catch (Exception ex)
			{
				return InternalError(null, ex);
			}
		}

		#endregion

		#region Get Flight

		private async Task<HttpResponseMessage> GetFlight(FlightBodyModel flightBodyModel = null)
		{
			Settings currentSettings = Settings.Instance;

			if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests)
			{
				m_Log.DebugFormat("GetFlight");
			}

			try
			{
				var response = await DataProvider.GetFlightList(flightBodyModel);
				// The list is serialized for the log only when debug, read-request and detailed
				// logging are all on.
				if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests && currentSettings.LogDetailed)
				{
					string loggerMessage = JsonConvert.SerializeObject(response, Formatting.Indented);
					m_Log.DebugFormat("<== GetRequests result for flights: {0}", loggerMessage);
				}
				return Request.CreateResponse(System.Net.HttpStatusCode.OK, response);

			}
			catch (Exception ex)
			{
				// Error logging depends on LogReadRequests as well as the error level.
				if (m_Log.IsErrorEnabled && currentSettings.LogReadRequests)
				{
					m_Log.Error("Could not get flights", ex);
				}
				return InternalError("Could not get flights", ex);
			}
		}



		#endregion
	}
}
