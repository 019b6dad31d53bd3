/*
 * Handles a POST that asks the data provider to validate a booking invoice. Post rejects a missing
 * body or an API key that is null or has length zero. GetValidateBookingInvoice then passes the
 * whole model to DataProvider.GetValidateBookingInvoice and returns its result with status 200.
 * Failures in the provider call are logged when both error logging and LogReadRequests are
 * enabled, then answered through InternalError. Nothing here checks AccountNumber or any other
 * field before the provider sees it.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [CompressContent]
    [Authorize]
    public class ValidateBookingInvoiceController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        // POST: api/ValidateBookingInvoice
        public async Task<HttpResponseMessage> Post([FromBody] ValidateBookingInvoiceBodyModel validateBookingInvoiceBodyModel)
        {
            try
            {
                if (validateBookingInvoiceBodyModel == null)
                {
                    return InvalidParameterValue("Invalid or empty validateBookingInvoiceBodyModel");
                }

                // The null test must come first, because reading Length on a null key would throw.
                if (validateBookingInvoiceBodyModel.BookingApiKey == null || validateBookingInvoiceBodyModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                return await GetValidateBookingInvoice(validateBookingInvoiceBodyModel);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetValidateBookingInvoice(ValidateBookingInvoiceBodyModel validateBookingInvoiceBodyModel)
        {
            var settings = Settings.Instance;

            // These two debug blocks run under the same condition, so each call writes two debug
            // lines: the account number first, then the method name.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetValidateBookingInvoice(accountNumber:{0})", validateBookingInvoiceBodyModel.AccountNumber);
            }

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetValidateBookingInvoice");
            }

            try
            {
                // The full body model, including BookingApiKey, is handed to the provider, which
                // decides what a valid invoice means.
                var data = await DataProvider.GetValidateBookingInvoice(validateBookingInvoiceBodyModel);
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    // Detailed logging serializes the provider result only when LogDetailed is
                    // also enabled.
                    m_Log.DebugFormat("<== GetRequests result for validate booking invoice: {0}", JsonConvert.SerializeObject(data, Formatting.Indented), false);
                }
                return Request.CreateResponse(HttpStatusCode.OK, data);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not validate booking invoice", ex);
                }
                return InternalError("Could not validate booking invoice", ex);
            }
        }
    }
}
