/*
 * Looks up a discount by its code for an HTTP GET and returns it as JSON, or a plain message when
 * no discount matches. Get only wraps GetDiscount in a last-chance catch. GetDiscount reads the
 * shared Settings.Instance for its logging switches, asks the shared BaseController.DataProvider
 * for the DiscountModel, and maps three outcomes onto responses: a discount is found, the result
 * is null, or the call throws.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;


namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Gets a discount based on a discount code
    /// </summary>
    [ForceHttps]
    [CompressContent]
    public class DiscountController : BaseController
    {
        /// <summary>
        /// One logger per class; inside this static initializer GetCurrentMethod().DeclaringType
        /// resolves to DiscountController, so every entry is tagged with this controller.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Gets a discount by its code
        /// </summary>
        /// <returns>DiscountModel for the discount code</returns>
        public async Task<HttpResponseMessage> Get(string DiscountCode)
        {
            // Catches what GetDiscount lets escape, such as an exception from reading
            // Settings.Instance, which sits outside GetDiscount's own try block.
            try
            {
                return await GetDiscount(DiscountCode);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetDiscount(string DiscountCode)
        {
            {
                Settings currentSettings = Settings.Instance;

                if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests) m_Log.DebugFormat("GetDiscountCode");

                try
                {
                    // DiscountCode goes to the provider exactly as received, including null or
                    // empty, because nothing here checks it.
                    DiscountModel discountModel = await BaseController.DataProvider.GetDiscount(DiscountCode);
                          
                    if (discountModel != null)
                    {
                        
                        if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests && currentSettings.LogDetailed)
                            m_Log.DebugFormat("<== GetRequests result for discount: {0}",
                                JsonConvert.SerializeObject(discountModel, Formatting.Indented));
                        return Request.CreateResponse(HttpStatusCode.OK, discountModel);
                    }
                    else
                    {
                        if (m_Log.IsDebugEnabled && currentSettings.LogReadRequests && currentSettings.LogDetailed)
                            m_Log.DebugFormat("<== GetRequests result for discount: {0}",
                                JsonConvert.SerializeObject("Invalid Voucher Code.", Formatting.Indented));
                        // An unknown code still answers 200 OK, with the bare string "Invalid
                        // Voucher Code." as the body, so callers must tell a match from a miss by
                        // the body's shape rather than by the status.
                        return Request.CreateResponse(HttpStatusCode.OK, "Invalid Voucher Code.");
                    }
                   
                }
                catch (Exception ex)
                {
                    if (m_Log.IsErrorEnabled && currentSettings.LogReadRequests) m_Log.Error("Could not get discount", ex);
                    // If the provider's exception message carries the same "Invalid Voucher Code."
                    // text, the caller gets a 500 with an Error/Message object rather than the
                    // generic InternalError shape; every other failure falls through to
                    // InternalError.
                    if (ex.Message.Contains("Invalid Voucher Code."))
                        return Request.CreateResponse(HttpStatusCode.InternalServerError,
                        new { Error = "Could not get discount", Message = "Invalid Voucher Code." });
                        return InternalError("Could not get discount.", ex);
                }
            }
        }
    }
}
