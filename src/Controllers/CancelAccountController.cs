/*
 * Cancels a user account in answer to an authorized POST that is forced onto HTTPS. Post checks
 * the body, its api key and its user id, and only then hands the request to CancelUser. CancelUser
 * passes the request to the data provider and returns the provider's result with status 200. If
 * the provider throws, CancelUser turns the exception into an internal error response, so Post's
 * own catch handles only failures during validation.
 */
namespace JalneNia.CustomerBookingAPI.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Web.Http;
    using CustomerBookingAPI.Filters;
    using CustomerBookingAPI.Models;
    using Newtonsoft.Json;
    using SLib.Logger;

    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class CancelAccountController : BaseController
    {
        /// <summary>
        ///     The log
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cancel Account Controller Post method CancelUser
        /// </summary>
        /// <param name="request">The request.<see cref="CancelUserRequestModel"/>.</param>
        /// <returns>The <see cref="HttpResponseMessage"/>.</returns>
        [HttpPost]
        public async System.Threading.Tasks.Task<HttpResponseMessage> Post([FromBody]CancelUserRequestModel request)
        {
            try
            {
                // A missing or unreadable body binds to null, so this check comes first because
                // the checks below read its members.
                if (request == null)
                {
                    return InvalidParameterValue("Invalid or empty User details");
                }

                // Only presence is checked: any non-empty key passes, and this method does not
                // compare it against anything.
                if (request.BookingApiKey == null || request.BookingApiKey.Length == 0)
                {
                    return InvalidParameterValue("Invalid or empty api key");
                }

                // Zero and negative ids are refused before any data call is made.
                if (request.UserId < 1)
                {
                    return InvalidParameterValue("Invalid or empty user id");
                }

                return await CancelUser(request);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        /// <summary>
        /// Cancel User
        /// </summary>
        /// <param name="request">The request.<see cref="CancelUserRequestModel"/>.</param>
        /// <returns>The <see cref="HttpResponseMessage"/>.</returns>
        private async System.Threading.Tasks.Task<HttpResponseMessage> CancelUser(CancelUserRequestModel request)
        {
            HttpResponseMessage response;
            var settings = Settings.Instance;

            // The whole request is serialized only when debug logging, LogSaveRequests and
            // LogDetailed are all on, so that cost is skipped otherwise.
            if (m_Log.IsDebugEnabled && settings.LogSaveRequests && settings.LogDetailed)
            {
                m_Log.Debug($"User Cancelling: {JsonConvert.SerializeObject(request, Formatting.Indented)}");
            }

            try
            {
                var isCancelled = await DataProvider.CancelUser(request);

                // The provider's result is sent as the body unchanged, so the client receives
                // whatever value isCancelled holds.
                response = Request.CreateResponse(HttpStatusCode.OK, isCancelled);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not Cancel User", ex);
                }

                // This catch passes a message so the client gets context, while Post's catch
                // passes null because it has none to give.
                response = InternalError("Could not Cancel User", ex);
            }
            finally
            {
                {
                    m_Log.Debug("User Cancelled!");
                }
            }

            return response;
        }
    }
}
