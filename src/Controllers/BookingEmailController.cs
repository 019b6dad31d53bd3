/*
 * Accepts a POST of a booking email model, checks it and, when it passes, hands it to the data
 * provider to update a booking's email flag, replying 200 with the id the provider returns. Post
 * does the validation and catches exceptions, while UpdateBookingEmailFlag does the logging, the
 * provider call and the reply. Checks run in a set order and the first failure ends the request:
 * missing model, missing api key, then the extra email address. The class attributes apply the
 * HTTPS, authorization and compression filters to every action.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.MessageClasses;
using System.Text.RegularExpressions;
using CompressContentAttribute = JalneNia.CustomerBookingAPI.Filters.CompressContentAttribute;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class BookingEmailController : BaseController
    {
        /// <summary>
        /// One logger for the class, named by its declaring type and shared by all requests.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] BookingEmailModel bookingEmailModel)
        {
            try
            {
                if (bookingEmailModel == null)
                {
                    return InvalidParameterValue("Invalid or empty bookingEmail");
                }

                if (bookingEmailModel.BookingApiKey == null || bookingEmailModel.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                // When EmailToOther is set, an extra address is required, and a null or empty
                // EmailExtra is refused before any pattern check.
                if (bookingEmailModel.EmailToOther)
                {
                    if (string.IsNullOrEmpty(bookingEmailModel.EmailExtra))
                    {
                        return InvalidParameterValue("Invalid or empty email address.");
                    }
                    else
                    {
                        string emailAddress = bookingEmailModel.EmailExtra;
                        Regex regex = new Regex(@"^([A-Za-z0-9_\-\.])+\@([A-Za-z0-9_\-\.])+\.([A-Za-z]{2,4})$");
                        if (!regex.IsMatch(emailAddress))
                        {
                            return InvalidParameterValue("Invalid or empty email address.");
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(bookingEmailModel.EmailExtra))
                {
                    string emailAddress = bookingEmailModel.EmailExtra;
                    Regex regex = new Regex(@"^([A-Za-z0-9_\-\.])+\@([A-Za-z0-9_\-\.])+\.([A-Za-z]{2,4})$");
                    if (!regex.IsMatch(emailAddress))
                    {
                        return InvalidParameterValue("Invalid or empty email address.");
                    }
                }

                return await UpdateBookingEmailFlag(bookingEmailModel);

            }
            catch (Exception ex)
            {
                // Any exception thrown by the checks or escaping the update is turned into an
                // internal error reply with no message of its own.
                return InternalError(null, ex);
            }
        }

        ///Updates the Booking Email Flag
        private async Task<HttpResponseMessage> UpdateBookingEmailFlag(BookingEmailModel bookingEmailModel)
        {
            try
            {
                m_Log.DebugFormat("Updating flag of booking email ... {0}", GetUserAgent());
                var settings = Settings.Instance;
                // The model is dumped only when debug logging and both the save-request and
                // detailed settings are on.
                if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
                {
                    // The dump works on a JSON copy, so masking the api key hides it from the log
                    // without changing the model passed to the data provider.
                    var loggedModel = JObject.FromObject(bookingEmailModel);
                    if (loggedModel["BookingApiKey"] != null)
                    {
                        loggedModel["BookingApiKey"] = "***";
                    }
                    m_Log.DebugFormat(" Setting Flag of Booking Email {0}", loggedModel.ToString(Formatting.Indented));
                }

                // The id of the updated booking; null when none of the key's bookings matched.
                long? BookingId = await DataProvider.UpdateBookingEmailFlag(bookingEmailModel);

                // The id goes back as the body with status 200 even when it is null.
                return Request.CreateResponse(HttpStatusCode.OK, BookingId);

            }
            catch (Exception ex)
            {
                return InternalError("Could not upadte flag of booking email", ex);
            }
            finally
            {
                // Runs on success and on failure, so every start message has a matching end
                // message.
                m_Log.Debug("... Updating flag of booking email.");
            }
        }
    }
}
