/*
 * Returns cancelled bookings for export over GET, filtered by port and supplier id strings and a
 * sync time. Get checks the sync time string for blank and parses it, then GetExportCancelBooking
 * asks DataProvider for the list and wraps it in a 200 response. Empty or unparsable sync times
 * give invalid-parameter responses. Provider failures are logged when read-request logging is on
 * and are returned as internal errors.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;

namespace JalneNia.CustomerBookingAPI.Controllers
{
	[ForceHttps]
	[Authorize]
	[CompressContent]
	public class ExportCancelBookingController : BaseController
	{
		#region Fields

		private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Get


		public async Task<HttpResponseMessage> Get(string portIds, string supplierIds, string syncDateTime)
		{
			Settings currentSettings = Settings.Instance;
			// Blank or whitespace-only sync times are refused before parsing.
			if (string.IsNullOrWhiteSpace(syncDateTime))
			{
				if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests)
				{
					m_Log.Debug("SyncDate could not be empty.");
				}
				return InvalidParameterValue("SyncDate could not be empty.");
			}
			DateTime? syncDateTimeConverted = null;
			try
			{
				// Any exception thrown while parsing is reported as a format error that names the
				// ddMMyyyyHHmmssfff pattern.
				syncDateTimeConverted = ConvertToDateTime(syncDateTime);
			}
			catch
			{
				if (m_Log.IsDebugEnabled && currentSettings.LogDetailed)
				{
					m_Log.Debug("Invalid SyncDate format. Use: ddMMyyyyHHmmssfff");
				}
				return InvalidParameterValue("Invalid SyncDate format. Use: ddMMyyyyHHmmssfff");
			}

			try
			{
				// A null result from the conversion would make .Value throw here, which lands in
				// the catch below as an internal error.
				return await GetExportCancelBooking(portIds, supplierIds, syncDateTimeConverted.Value);
			}
			catch (Exception ex)
			{
				return InternalError(null, ex);

			}
		}


		#endregion

		#region Get Export Cancel Booking

		/// <summary>
		/// Get Export Cancel Booking list
		/// </summary>
		private async Task<HttpResponseMessage> GetExportCancelBooking(string portIds
			, string supplierIds
			, DateTime syncDateTime)
		{

			Settings config = Settings.Instance;

			if (m_Log.IsDebugEnabled && config.LogReadRequests)
			{
				m_Log.DebugFormat("GetExportCancelBooking");
			}

			try
			{
				var response = await DataProvider.GetExportCancelBooking(portIds, supplierIds, syncDateTime);
				// Indented JSON of the result is built only when debug, read-request and detailed
				// logging are all enabled.
				if (m_Log.IsDebugEnabled && config.LogReadRequests && config.LogDetailed)
				{
					string loggerMessage = JsonConvert.SerializeObject(response, Formatting.Indented);
					m_Log.DebugFormat("<== GetRequests result for exported cancel booking: {0}", loggerMessage);
				}
				return Request.CreateResponse(System.Net.HttpStatusCode.OK, response);

			}
			catch (Exception ex)
			{
				if (m_Log.IsErrorEnabled && config.LogReadRequests)
				{
					m_Log.Error("Could not get exported cancel booking", ex);
				}
				return InternalError("Could not get exported cancel booking", ex);
			}
		}



		#endregion

	}
}
