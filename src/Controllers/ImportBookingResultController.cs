/*
 * Accepts a posted list of booking results, hands it to DataProvider.SaveImportBookingResults and
 * answers 200 OK with no body on success. Post rejects a missing body and delegates to
 * SaveImportBookingResults, which catches data-layer failures itself. Post's own catch covers
 * anything thrown outside that inner try.
 */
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
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class ImportBookingResultController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodInfo.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody]List<BookingResultModel> saveBookingResult)
        {
            try
            {
                if (saveBookingResult == null)
                {
                    // Only a null list is rejected here; an empty list passes through and is sent
                    // to the data provider unchanged.
                    return InvalidParameterValue("Invalid or empty saveBookingResult");
                }

                return await SaveImportBookingResults(saveBookingResult);
            }
            catch (System.Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SaveImportBookingResults(List<BookingResultModel> saveBookingResult)
        {
            var settings = Settings.Instance;

            // This entry line is written without the LogReadRequests check that gates the detailed
            // dump below.
            m_Log.DebugFormat("SaveImportBookingResults");

            // Serializing the whole list is costly, so it happens only when debug logging,
            // LogReadRequests and LogDetailed are all on.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
            {
                m_Log.DebugFormat(" Save Booking Results {0}", JsonConvert.SerializeObject(saveBookingResult, Formatting.Indented));
            }

            HttpResponseMessage responseMessage;
            try
            {
                await DataProvider.SaveImportBookingResults(saveBookingResult);

                responseMessage = Request.CreateResponse(HttpStatusCode.OK);
            }
            catch (System.Exception ex)
            {
                responseMessage = InternalError("Could not SaveImportBookingResults", ex);
            }
            return responseMessage;
        }
    }
}
