/*
 * Answers a POST with the booking notice hours the data provider returns for the posted body, as a
 * 200 reply with the list. The body is handed on without checks, and any exception is turned into
 * a 500 reply; debug and error logging happen only when the matching settings allow read-request
 * logging.
 */
using SLib.Logger;
using SLib.TDData;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class BookingNoticeHourController : BaseController
    {
        #region Class variables

        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Http methods

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] NoticeHoursBodyModel noticeHoursBodyModel)
        {
            try
            {
                // A null body is passed on as it is.
                return await GetBookingNoticeHourByPortAndVehicleType(noticeHoursBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        #endregion

        #region Private methods

        private async Task<HttpResponseMessage> GetBookingNoticeHourByPortAndVehicleType(NoticeHoursBodyModel noticeHoursBodyModel)
        {
            var settings = Settings.Instance;
            // The entry line is logged only when debug logging and read-request logging are both
            // on.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetBookingNoticeHour");
            }

            try
            {
                var bookingNoticeHourList = await DataProvider.GetBookingNoticeHourList(noticeHoursBodyModel);

                // Detailed logging also needs LogDetailed, since it serializes the whole result
                // list.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for Booking Notice Hours: {0}", JsonConvert.SerializeObject(bookingNoticeHourList, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, bookingNoticeHourList);
            }
            catch (Exception ex)
            {
                // The error is logged only if read-request logging is on, but the 500 reply is
                // sent either way.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get suburbs", ex, false, "GetBookingNoticeHourByPortAndVehicleType");
                }

                return InternalError("Could not get Booking Notice Hours", ex);
            }

        }

        #endregion

    }
}
