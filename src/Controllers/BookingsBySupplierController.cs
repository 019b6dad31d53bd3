/*
 * Returns the bookings the data provider finds for a supplier, taking the filter from the POST
 * body. The body must be present and carry a supplier code that is not blank, or a 400 reply is
 * sent before the provider is called. Errors from the lookup are logged when read-request logging
 * is on and returned as 500 replies.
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
    public class BookingsBySupplierController : BaseController
    {
        #region Class variables

        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Http methods

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingsBySupplierBodyModel bookingsBySupplierBodyModel)
        {
            // Read before validation so a rejected supplier code can be logged under the same
            // settings.
            var settings = Settings.Instance;

            // These checks sit outside the try block, so they return their 400 replies directly.
            if (bookingsBySupplierBodyModel == null)
            {
                return InvalidParameterValue("Invalid or empty bookingsBySupplierBodyModel");
            }

            // Null, empty and whitespace-only codes are all rejected.
            if (string.IsNullOrWhiteSpace(bookingsBySupplierBodyModel.SupplierCode))
            {
                if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                {
                    m_Log.Debug("Supplier Code could not be empty.", false, "Post");
                }
                // The reply asks the caller to request maintenance data first.
                return InvalidParameterValue("Supplier Code could not be empty. Please request Maintenance data first.");
            }

            try
            {
                // Exceptions from the lookup are caught inside it; this catch handles anything
                // that still escapes.
                return await GetBookingListBySupplier(bookingsBySupplierBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        #endregion

        #region Private methods

        private async Task<HttpResponseMessage> GetBookingListBySupplier(BookingsBySupplierBodyModel bookingsBySupplierBodyModel)
        {
            var settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetBookingBySupplierList");
            }

            try
            {
                var supplierBookingModelList = await DataProvider.GetBookingsBySupplier(bookingsBySupplierBodyModel);

                // The result list is serialized for the log only under detailed read-request
                // logging.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for supplier bookings: {0}", JsonConvert.SerializeObject(supplierBookingModelList, Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, supplierBookingModelList);
            }
            catch (Exception ex)
            {
                // Logging is optional, but the 500 reply below is sent in every failure case.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get supplier bookings", ex, false, "GetBookingListBySupplier");
                }

                return InternalError("Could not get supplier bookings", ex);
            }

        }

        #endregion

    }
}
