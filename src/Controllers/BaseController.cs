/*
 * Shared base for the API controllers: it holds one data provider for all of them, reads the
 * caller's numeric id from the Sid claim and the client address and user agent from the hosting
 * HTTP context, builds the JSON error replies sent as 401, 400 and 500, and parses dates written
 * in fixed digit formats. The data provider is created on first use and then reused by every
 * request and every derived controller.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Security.Claims;
using Newtonsoft.Json;
using SLib.TDData;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.DataProvider;
using System.Globalization;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    public class BaseController : ApiController
    {
        #region Class Variables

        /// <summary>
        /// Static, so one provider is stored per process and seen by every class that derives from
        /// BaseController.
        /// </summary>
        private static IJalneNiaAPIDataProvider m_DataProvider;

        #endregion

        #region Variables

        protected static IJalneNiaAPIDataProvider DataProvider
        {
            // The first read builds the provider from Settings.Instance and stores it; later reads
            // return the stored object.
            get { return m_DataProvider ?? (m_DataProvider = WebAPIDataProvider.GetInstance(Settings.Instance)); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets Current user Id
        /// </summary>
        /// <returns>if claims not set will return null</returns>
        protected long? GetUserId()
        {

            // The current principal must be a ClaimsPrincipal for the cast to work;
            // SingleOrDefault throws if the principal carries more than one Sid claim.
            var userId = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.Where(c => c.Type == ClaimTypes.Sid)
                    .Select(c => c.Value).SingleOrDefault();

            // A missing or empty Sid claim gives null instead of an error.
            if (string.IsNullOrEmpty(userId))
                return null;

            try
            {
                // For example "42" becomes 42; text that is not a number, or one too large for a
                // long, throws and falls to the catch, which returns null.
                return Convert.ToInt64(userId);
            }
            catch
            {
                return null;
            }


        }

        /// <summary>
        /// Gets Client Ip from the Request
        /// </summary>
        /// <param name="request">HttpRequestMessage to track the client Ip</param>
        /// <returns>client Ip of the request</returns>
        protected string GetClientIp(HttpRequestMessage request = null)
        {
            // With no argument the controller's own current request is used.
            request = request ?? Request;

            // If the request has no "MS_HttpContext" entry, the address comes from
            // HttpContext.Current, or null when there is no current context.
            if (!request.Properties.ContainsKey("MS_HttpContext")) return HttpContext.Current == null ? null : HttpContext.Current.Request.UserHostAddress;

            // The stored entry is cast to HttpContextWrapper, so any other type there would throw.
            var ctx = (HttpContextWrapper)request.Properties["MS_HttpContext"];
            return ctx.Request.UserHostAddress;
        }

        /// <summary>
        /// Follows the same lookup as GetClientIp but returns the User-Agent header.
        /// </summary>
        protected string GetUserAgent(HttpRequestMessage request = null)
        {
            request = request ?? Request;

            if (!request.Properties.ContainsKey("MS_HttpContext")) return HttpContext.Current == null ? null : HttpContext.Current.Request.UserAgent; ;

            var ctx = (HttpContextWrapper)request.Properties["MS_HttpContext"];
            return ctx.Request.UserAgent;
        }


        /// <summary>
        /// Gets Access Denied response
        /// </summary>
        /// <returns>object indicating that 401 is sent</returns>
        protected HttpResponseMessage AccessDenied()
        {
            // Sent as JSON with an error code and a fixed message.
            return Request.CreateResponse(HttpStatusCode.Unauthorized,
                new
                {
                    error = "access_denied",
                    message = "The chauffeur does not have permissions to do the request"
                });
        }

        /// <summary>
        /// Gets Invalid Date response
        /// </summary>
        /// <returns>object indicating that 400 is sent</returns>
        protected HttpResponseMessage InvalidDate(string value)
        {
            // The message echoes the rejected text and names the only format it gives.
            return Request.CreateResponse(HttpStatusCode.BadRequest,
                new
                {
                    error = "invalid_date",
                    message = $"Invalid DateTime passed [{value}]. Please specify DateTime in format: ddMMyyyyHHmmssfff"
                });
        }

        /// <summary>
        /// Gets Invalid parameter response
        /// </summary>
        /// <param name="value">the value of the invalid parameter</param>
        /// <returns>object indicating that 400 is sent</returns>
        protected HttpResponseMessage InvalidParameterValue(string value)
        {
            return Request.CreateResponse(HttpStatusCode.BadRequest,
                new
                {
                    error = "invalid_parameter",
                    message = $"Invalid Parameter Value: {value}"
                });
        }

        /// <summary>
        /// Gets Internal Error response
        /// </summary>
        /// <param name="error">the error type</param>
        /// <returns>object indicating that 500 is sent</returns>
        protected HttpResponseMessage InternalError(string error = null, Exception ex = null)
        {
            // The error code falls back to "exception" when null or empty; the message is taken
            // from the exception.
            return Request.CreateResponse(HttpStatusCode.InternalServerError,
                new
                {
                    error = string.IsNullOrEmpty(error) ? "exception" : error,
                    message = ex.Message
                });
        }

        protected DateTime ConvertToDateTime(string value)
        {
            // Collapses a double space, trims, then accepts exactly 8 digits (day, month, year),
            // 14 (plus hours, minutes, seconds) or 17 (plus milliseconds); the result is marked as
            // local time and any other text throws FormatException.
            return DateTime.ParseExact(value.Replace("  ", " ").Trim(), new[] { "ddMMyyyy", "ddMMyyyyHHmmss", "ddMMyyyyHHmmssfff" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }
        #endregion
    }
}
