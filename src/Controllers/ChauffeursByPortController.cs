/*
 * Returns the chauffeurs linked to a port in answer to an authorized POST that is forced onto
 * HTTPS. Post refuses a null body or a port id of zero or less, and then GetChauffeursByPort asks
 * the data provider for the list and sends it back with status 200. When the provider throws, the
 * exception text is searched for two known phrases, and each becomes a 500 response with a fixed
 * detail. Any other exception goes to the shared InternalError helper. All logging depends on the
 * shared Settings flags.
 */
namespace JalneNia.CustomerBookingAPI.Controllers
{
    using System;
    using System.Collections.Generic;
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
    public class ChauffeursByPortController : BaseController
    {
        /// <summary>
        ///     The log
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Chauffeur By Port Controller Post method GetChauffeursByPort
        /// </summary>
        /// <param name="chauffeursByPortRequest">The chauffeursByPortRequest.<see cref="ChauffeursByPortRequest"/>.</param>
        /// <returns>The <see cref="HttpResponseMessage"/>.</returns>
        [HttpPost]
        public async System.Threading.Tasks.Task<HttpResponseMessage> Post([FromBody]ChauffeursByPortRequest chauffeursByPortRequest)
        {
            try
            {
                if (chauffeursByPortRequest == null)
                {
                    return InvalidParameterValue("Invalid or empty PortInformation");
                }

                // A port id of 0 or below cannot name a port, so the request is refused before any
                // data call.
                if (chauffeursByPortRequest.PortId <= 0)
                {
                    return InvalidParameterValue("Invalid or empty port id.");
                }

                // GetChauffeursByPort catches its own exceptions, so the catch below mostly covers
                // the validation steps above.
                return await GetChauffeursByPort(chauffeursByPortRequest);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        /// <summary>
        /// Get Chauffeurs By Port
        /// </summary>
        /// <param name="chauffeursByPortRequest">The chauffeursByPortRequest.<see cref="ChauffeursByPortRequest"/>.</param>
        /// <returns>The <see cref="HttpResponseMessage"/>.</returns>
        private async System.Threading.Tasks.Task<HttpResponseMessage> GetChauffeursByPort(ChauffeursByPortRequest chauffeursByPortRequest)
        {
            HttpResponseMessage response;
            var settings = Settings.Instance;

            // Only the method name is logged here; the full result is logged further down, and
            // only when LogDetailed is also set.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.Debug("GetChauffeursByPort");
            }

            try
            {
                List<ChauffeursByPortResponse> chauffeurList = await DataProvider.GetChauffeursByPort(chauffeursByPortRequest);

                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    // The list is serialized with indentation and placed at {0}, so the size of
                    // this log entry grows with the number of chauffeurs returned.
                    m_Log.DebugFormat(
                        "<== GetRequests result for GetChauffeursByPort: {0}",
                        JsonConvert.SerializeObject(chauffeurList, Formatting.Indented),
                        false);
                }

                response = Request.CreateResponse(HttpStatusCode.OK, chauffeurList);
            }
            catch (Exception ex)
            {
                // The error is logged before a response is chosen, so it is recorded whichever
                // branch follows, provided error logging and LogReadRequests are on.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get chauffeurs by port.", ex);
                }

                // The match is on a substring of the message text. An exception whose message
                // contains this exact phrase anywhere takes this branch, and different wording
                // from the provider falls through to the generic branch. If a message holds both
                // phrases, this first check wins.
                if (ex.Message.Contains("Invalid Chuaffeur Id."))
                {
                    // The anonymous object serializes to a body with Message and MessageDetail
                    // fields, which gives the client a readable reason without exception details.
                    response = Request.CreateResponse(HttpStatusCode.InternalServerError, new
                    {
                        Message = "Could not get chauffeurs by port.",
                        MessageDetail = "Invalid Chuaffeur Id."
                    });
                }
                else if (ex.Message.Contains("Invalid Port Id."))
                {
                    response = Request.CreateResponse(HttpStatusCode.InternalServerError, new
                    {
                        Message = "Could not get chauffeurs by port.",
                        MessageDetail = "Invalid Port Id."
                    });
                }
                else
                {
                    // Every other failure goes to the base helper with this message and the
                    // exception.
                    response = InternalError("Could not get chauffeurs by port.", ex);
                }
            }

            return response;
        }
    }
}
