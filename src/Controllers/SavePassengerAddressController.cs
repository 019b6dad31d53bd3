/*
 * Saves a passenger address by the same path as the other save controllers. Post runs a null check
 * and the data-annotation checks. SavePassengerAddress then does optional detailed logging and a
 * data-provider save, and replies with the address Id. Errors in either stage become
 * internal-error responses, and the inner stage adds the text "Could not SavePassengerAddress".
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
    /// Save a passenger address.
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class SavePassengerAddressController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, null);

        /// <summary>
        /// Save a passenger address.
        /// </summary>
        /// <param name="address">Address object to save.</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] SavePassengerAddressBodyModel address)
        {
            try
            {
                // A null body is rejected before validation, since the ValidationContext
                // constructor needs an object instance.
                if (address == null)
                {
                    return InvalidParameterValue("Invalid or empty address");
                }
                var validationContext = new System.ComponentModel.DataAnnotations.ValidationContext(address);
                var results = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // All properties are checked, and results collects every failure rather than
                // stopping at the first.
                var valid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(address, validationContext, results, validateAllProperties: true);
                if (!valid)
                {
                    // Messages are joined with ", ", so an address that fails two rules yields one
                    // message listing both.
                    var message = string.Join(", ", results.Select(r => r.ErrorMessage));
                    return InvalidParameterValue(message);
                }

                return await SavePassengerAddress(address);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SavePassengerAddress(SavePassengerAddressBodyModel address)
        {
            try
            {
                m_Log.DebugFormat("SavePassengerAddress... {0}", GetUserAgent());

                Settings instance = Settings.Instance;
                // Detailed logging runs only when debug is enabled and both settings flags are on.
                if (m_Log.IsDebugEnabled && instance.LogSaveRequests && instance.LogDetailed)
                {
                    m_Log.DebugFormat("SavePassengerAddress: {0}",
                        Newtonsoft.Json.JsonConvert.SerializeObject(address), Newtonsoft.Json.Formatting.Indented);
                }

                await DataProvider.SavePassengerAddress(address);

                // Replies 200 with the Id read after the save, so an id assigned by the data
                // provider reaches the caller.
                return this.Request.CreateResponse(HttpStatusCode.OK, address.Id);
            }
            catch (Exception ex)
            {

                return InternalError("Could not SavePassengerAddress", ex);
            }
            finally
            {
            }
        }

    }
}
