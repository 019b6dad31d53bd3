/*
 * Handles a POST asking for a client report link: the body is checked against its data
 * annotations, then GetReportUrl turns it into a link and returns it. GetReportUrl puts the client
 * id and the two dates in a query string, runs it through CustomerBookingAPI_Encrypt and escapes
 * it. It appends the result to the reports API URI and sends that URL to the shortener endpoint.
 * The shortener's reply comes back as the Url field. Failures inside GetReportUrl are caught there
 * and become 500 responses, so the outer catch in Post only sees errors from validation or
 * argument handling.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using SLib.Logger;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CommonClasses;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class ClientReportsController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] ClientReportBodyModel req)
        {
            try
            {
                if (req == null)
                {
                    return InvalidParameterValue("Invalid or empty ClientReport");
                }
                var context = new ValidationContext(req);
                var validationResults = new List<ValidationResult>();
                
                // Passing true checks every validation attribute, not only the Required ones. All
                // failure messages are joined into one error, so two failures "A" and "B" come
                // back as "A, B".
                if (!Validator.TryValidateObject(req, context, validationResults, true))
                {
                    var errorMessages = string.Join(", ", validationResults.Select(r => r.ErrorMessage));
                    return InvalidParameterValue(errorMessages);
                }
                // Errors from the remote calls are caught inside GetReportUrl, so they reach the
                // caller as responses rather than exceptions.
                return await GetReportUrl(req);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }
        
        private async Task<HttpResponseMessage> GetReportUrl(ClientReportBodyModel req)
        {
            var settings = Settings.Instance;
            var apiUrl = Settings.ReportsApiUri;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetReportUrl");
            }

            try
            {
                // The yyyy-MM format sends only the year and month, so the day and time of both
                // dates are dropped. The whole query string is encrypted first and the output is
                // then escaped, which keeps it usable as a single URL segment.
                var getData = Uri.EscapeDataString($"clientId={req.ClientId}&fromDate={req.FromDate:yyyy-MM}&toDate={req.ToDate:yyyy-MM}".CustomerBookingAPI_Encrypt());
                // Plain concatenation, so ReportsApiUri must already end with whatever separator
                // the reports API expects before the data.
                var url = apiUrl + getData;
                {
                    using (var httpClient = new HttpClient())
                    {
                        // The full report URL is encoded again because it travels as a parameter
                        // inside the shortener URL. Its data part is therefore escaped twice.
                        var tinyurlRequest = $"{Settings.ShortenerUri}{HttpUtility.UrlEncode(url)}";
                        // GetStringAsync throws on a non-success status, which sends the flow to
                        // the catch below.
                        var response = await httpClient.GetStringAsync(tinyurlRequest);
                        var data = new
                        {
                            Url = response
                        };
                        // The shortener's reply body is returned as it is, without trimming or
                        // parsing.
                        return Request.CreateResponse(HttpStatusCode.OK, data);
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get client reports.", ex);
                }
                // The match is a substring test on the exception message, and any other failure
                // falls through to the generic InternalError.
                if (ex.Message.Contains("Invalid API key."))
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { error = "not get client reports..", details = "Invalid API Key." });
                }
                return InternalError($"Could not not get client reports..", ex);
            }
        }
    }
}
