/*
 * Returns one page of passengers for a client and contact to an authorized POST. Post rejects a
 * null or invalid body, then GetPassengersByClient queries DataProvider and wraps the page in a
 * 200 response. Failures inside the query become InternalError with a message, while anything
 * escaping it becomes InternalError with a null message.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models.BodyModels;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [JalneNia.CustomerBookingAPI.Filters.ForceHttps]
    [Authorize]
    [JalneNia.CustomerBookingAPI.Filters.CompressContent]
    public class AccountPassengersController : BaseController
    {
        /// <summary>
        /// One static logger per class, keyed by the type that declares this initializer.
        /// </summary>
        private static readonly SLib.Logger.ILogWrapper m_Log = SLib.Logger.LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post(PassengerByClientBodyModel req)
        {
            if (req == null)
            {
                return InvalidParameterValue("Invalid or empty PassengersByClient");
            }
            var context = new System.ComponentModel.DataAnnotations.ValidationContext(req);
            var results = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
            // Passing true checks every property's validation attributes, not only Required ones,
            // and collects all failures into results.
            var isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(req, context, results, true);
            if (!isValid)
            {
                // All failure messages are joined into one string; for example, "X is required"
                // and "Y is required" give "X is required, Y is required".
                var errorMessages = string.Join(", ", results.Select(r => r.ErrorMessage));
                return InvalidParameterValue(errorMessages);
            }

            try
            {
                return await GetPassengersByClient(req);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }
        private async Task<HttpResponseMessage> GetPassengersByClient(PassengerByClientBodyModel req)
        {
            var _settings = Settings.Instance;
            if (m_Log.IsDebugEnabled && _settings.LogReadRequests)
                m_Log.DebugFormat("GetPassengersByClient");

            try
            {
                // ClientId and ContactId are read through Value, so an unset one throws
                // InvalidOperationException, which the catch below turns into an error response.
                var result = await DataProvider.GetPaginatedPassengersByClient(req.ClientId.Value, req.ContactId.Value, req.BookingApiKey, req.pageNumber, req.pageSize);

                if (m_Log.IsDebugEnabled && _settings.LogReadRequests && _settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for GetPassengersByClient: {0}", JsonConvert.SerializeObject(result, Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && _settings.LogReadRequests)
                    m_Log.Error($"Could not get GetPassengersByClient", ex);

                return InternalError("Could not get GetPassengersByClient", ex);
            }
        }
    }
}
