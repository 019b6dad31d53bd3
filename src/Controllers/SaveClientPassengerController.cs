/*
 * Saves a client passenger. Post rejects a null body, checks every data-annotation rule and
 * returns the joined failure messages as an invalid-parameter response. SaveClientPassenger then
 * optionally logs the model and passes it to the data provider. The reply carries the passenger's
 * Id as it stands after the save, and exceptions become internal-error responses.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models.BodyModels;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Save a client passenger.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class SaveClientPassengerController : BaseController
    {
        /// <summary>
        /// Logger named after this class, resolved by reflection and shared across requests.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, null);

        /// <summary>
        /// Save a client passenger.
        /// </summary>
        /// <param name="passenger">Passenger object to save.</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] SaveClientPassengerBodyModel passenger)
        {
            try
            {
                if (passenger == null)
                {
                    return InvalidParameterValue("Invalid or empty passenger");
                }

                var validationContext = new System.ComponentModel.DataAnnotations.ValidationContext(passenger);
                var results = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // Because validateAllProperties is true, every property's attributes are checked;
                // without it only Required attributes would run.
                var valid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(passenger, validationContext, results, validateAllProperties: true);
                if (!valid)
                {
                    // With two failures "X" and "Y", the reply message is "X, Y".
                    var message = string.Join(", ", results.Select(r => r.ErrorMessage));
                    return InvalidParameterValue(message);
                }

                return await SaveClientPassenger(passenger);

            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SaveClientPassenger(SaveClientPassengerBodyModel passenger)
        {
            try
            {
                m_Log.DebugFormat("SaveClientpassenger... {0}", GetUserAgent());

                Settings instance = Settings.Instance;
                // Logging the full model needs debug level plus both LogSaveRequests and
                // LogDetailed; IsDebugEnabled is tested first so serialization is skipped
                // otherwise.
                if (m_Log.IsDebugEnabled && instance.LogSaveRequests && instance.LogDetailed)
                {
                    m_Log.DebugFormat("Send supplier confirmation number: {0}",
                       Newtonsoft.Json.JsonConvert.SerializeObject(passenger), Newtonsoft.Json.Formatting.Indented);
                }

                await DataProvider.SaveClientPassenger(passenger);

                // The Id is read after the awaited save, so an id set by the data provider during
                // the save is the one returned.
                return this.Request.CreateResponse(HttpStatusCode.OK, passenger.Id);
            }
            catch (Exception ex)
            {

                return InternalError("Could not save client passenger", ex);
            }
            finally
            {
            }
        }

    }
}
