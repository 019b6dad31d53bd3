/*
 * Returns the export booking list over GET, filtered by port and supplier id strings, a modified
 * flag and a sync time. Get checks the sync time string for blank and parses it with
 * ConvertToDateTime, then GetExportBookingList queries DataProvider and wraps the result in a 200
 * response. Each stage maps its failure to its own response: a bad or empty sync time gives an
 * invalid-parameter response, and query failures give an internal error.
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
	public class ExportBookingListController : BaseController
	{
		#region Fields

		private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Get

		public async Task<HttpResponseMessage> Get(string portIds, string supplierIds, bool isModified, string syncDateTime)
		{
			Settings currentSettings = Settings.Instance;
			// Whitespace-only input counts as empty, so it is refused here and never reaches the
			// parser.
			if (string.IsNullOrWhiteSpace(syncDateTime))
			{
				if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests)
				{
					m_Log.Debug("SyncDate could not be empty.");
				}
				return InvalidParameterValue("SyncDate could not be empty.");
			}
			DateTime? syncDateTimeConverted = null;
			// Any exception from ConvertToDateTime is reported as a format error, and the
			// exception itself is not logged. This debug line depends on LogDetailed, not
			// LogReadRequests.
			try
			{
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
				// If the conversion returned null without throwing, .Value throws
				// InvalidOperationException here, and the catch below turns it into an internal
				// error.
				return await GetExportBookingList(portIds, supplierIds, isModified, syncDateTimeConverted.Value);
			}
			catch (Exception ex)
			{
				return InternalError(null, ex);
			}
		}


		#endregion

		#region Get Export Booking List

		/// <summary>
		/// Get Export Booking list
		/// </summary>
		private async Task<HttpResponseMessage> GetExportBookingList(string portIds, string supplierIds, bool isModified, DateTime syncDateTime)
		{
			Settings currentSettings = Settings.Instance;

			if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests)
			{
				m_Log.DebugFormat("GetExportBookingList");
			}

			try
			{
				// portIds and supplierIds are passed on as received, with no parsing or null
				// checks here.
				var response = await DataProvider.GetExportBookingList(portIds, supplierIds, isModified, syncDateTime);
				if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests && currentSettings.LogDetailed)
				{
					string loggerMessage = JsonConvert.SerializeObject(response, Formatting.Indented);
					m_Log.DebugFormat("<== GetRequests result for exported booking: {0}", loggerMessage);
				}
				return Request.CreateResponse(System.Net.HttpStatusCode.OK, response);

			}
			catch (Exception ex)
			{
				// Error logging requires LogReadRequests as well as the error level, so a failure
				// can reach the client with no log entry.
				if (m_Log.IsErrorEnabled && currentSettings.LogReadRequests)
				{
					m_Log.Error("Could not get exported booking", ex);
				}
				return InternalError("Could not get exported booking", ex);
			}
		}

		#endregion

	}
}
