/*
 * Prices a booking quote over POST. Post rejects a missing body or a null or empty booking API
 * key, then GetQuote asks DataProvider for the booking price and returns it with status 200.
 * Data-layer exceptions and other failures both become internal errors, but they are logged
 * differently and carry different messages.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models.BodyModels;

namespace JalneNia.CustomerBookingAPI.Controllers
{
	[ForceHttps]
	[Authorize]
	[CompressContent]
	public class GetQuoteController : BaseController
	{
		#region Fields

		private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Post

		[HttpPost]
		public async Task<HttpResponseMessage> Post([FromBody] GetQuoteRequestModel QuoteBookingModel)
		{
			try
			{
				if (QuoteBookingModel == null)
				{
					return InvalidParameterValue("Invalid or empty BookingInformation");
				}
				// An API key made of spaces passes, since only null or zero length is checked.
				if (QuoteBookingModel.BookingApiKey == null || QuoteBookingModel.BookingApiKey.Length == 0)
				{
					return InvalidParameterValue("Invalid or empty api key");
				}
				return await GetQuote(QuoteBookingModel);
			}
			catch (Exception ex)
			{
				return InternalError(null, ex);
			}
		}

		#endregion

		#region Get Quote
		
		/// <summary>
		/// Get Quote 
		/// </summary>
		private async Task<HttpResponseMessage> GetQuote(GetQuoteRequestModel QuoteBookingModel)
		{
			Settings currentSettings = Settings.Instance;

			if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests)
			{
				m_Log.DebugFormat("GetQuote");
			}

			try
			{
				var response = await DataProvider.GetBookingPrice(QuoteBookingModel);
				if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests && currentSettings.LogDetailed)
				{
					string loggerMessage = JsonConvert.SerializeObject(response, Formatting.Indented);
					m_Log.DebugFormat("<== GetRequests result for Quote: {0}", loggerMessage);
				}
				return Request.CreateResponse(System.Net.HttpStatusCode.OK, response);
			}
			catch (SLib.TDData.Core.TDDBException tddex)
			{
				return InternalError(null, tddex);
			}
			catch (Exception ex)
			{
				if (m_Log.IsErrorEnabled && currentSettings.LogReadRequests)
				{
					m_Log.Error("Could not get Quote", ex);
				}
				return InternalError("Could not get Quote", ex);
			}
		}



		#endregion
	}
}
