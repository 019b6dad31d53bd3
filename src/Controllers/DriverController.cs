/*
 * Serves driver details over POST. The action rejects a missing body or an empty booking API key,
 * then GetDriver fetches the driver from DataProvider and returns it as a 200 response. Failures
 * become error responses built by BaseController helpers, and the LogReadRequests and LogDetailed
 * settings control what gets logged.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net;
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
	public class DriverController : BaseController
	{
		#region Fields

		private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Post

		[HttpPost]
		public async Task<HttpResponseMessage> Post([FromBody] DriverBodyModel driverBodyModel)
		{
			try
			{
				if (driverBodyModel == null)
				{
					return InvalidParameterValue("Invalid or empty driverBodyModel");
				}
				// A key made only of spaces passes this check, because only null or zero length is
				// rejected.
				if (driverBodyModel.BookingApiKey == null || driverBodyModel.BookingApiKey.Length == 0)
				{
					return InvalidParameterValue("Invalid or empty api key");
				}

				return await GetDriver(driverBodyModel);

			}
			catch (Exception ex)
			{
				// Catches anything thrown outside GetDriver's own handler and passes no custom
				// message.
				return InternalError(null, ex);
			}
		}

		#endregion

		#region Get Driver

		private async Task<HttpResponseMessage> GetDriver(DriverBodyModel driverBodyModel)
		{
			Settings currentSettings = Settings.Instance;

			if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests)
			{
				m_Log.DebugFormat("GetDriver");
			}

			try
			{
				DriverModel response = await DataProvider.GetDriver(driverBodyModel);
				// The response is serialized to indented JSON only when debug logging,
				// read-request logging and detailed logging are all on, so the serialization cost
				// is skipped otherwise.
				if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests && currentSettings.LogDetailed)
				{
					string loggerMessage = JsonConvert.SerializeObject(response, Formatting.Indented);
					m_Log.DebugFormat("<== GetRequests result for Driver: {0}", loggerMessage);
				}
				return Request.CreateResponse(HttpStatusCode.OK, response);

			}
			catch (Exception ex)
			{
				if (m_Log.IsErrorEnabled && currentSettings.LogReadRequests)
				{
					m_Log.Error("Could not get driver details", ex);
				}
				return InternalError("Could not get driver details", ex);
			}
		}

		#endregion



	}
}
