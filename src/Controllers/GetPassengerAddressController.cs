/*
 * Serves a POST that returns the addresses for a passenger. POST checks the body against its data
 * annotation attributes and joins any failures into one message for InvalidParameterValue. A valid
 * body goes to GetPassengerAddress, which fetches the list from DataProvider, logs it when
 * Settings allow, and returns it with 200.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

using SLib.Logger;
using System.Reflection;
using JalneNia.CommonClasses;
using JalneNia.CustomerBookingAPI;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetPassengerAddressController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns a list of all address
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> POST(PassengerAddressBodyModel req)
        {
            if (req == null)
            {
                return InvalidParameterValue("Invalid or empty PassengerAddress");
            }

            var context = new ValidationContext(req);
            var results = new List<ValidationResult>();

            // Passing true validates every annotated property, not only the required ones. Each
            // failure adds one ValidationResult, so failures reading "X is invalid" and "Y is
            // required" become the single message "X is invalid, Y is required".
            if (!Validator.TryValidateObject(req, context, results, true))
            {
                string validate = string.Join(", ", results.Select(r => r.ErrorMessage));

                return InvalidParameterValue(validate);

            };

            // Validation runs before this try, so only exceptions from the lookup reach the catch
            // below.
            try
            {
                return await GetPassengerAddress(req);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetPassengerAddress(PassengerAddressBodyModel req)
        {
            Settings gs = Settings.Instance;

            //Checking Debug Mode
            if (m_Log.IsDebugEnabled && gs.LogReadRequests)
            {
                m_Log.DebugFormat("GetPassengerAddress");
            }

            try
            {
                List<PassengerAddressModel> result = await DataProvider.GetPassengerAddress(req);

                // The result is serialized for the log only when LogDetailed is also on. Otherwise
                // only the method name above is written.
                if (m_Log.IsDebugEnabled && gs.LogReadRequests)
                {
                    if (gs.LogDetailed)
                    {
                        m_Log.DebugFormat("<== GetRequests result for PassengerAddress: {0}", JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented), false);
                    }
                }

                return Request.CreateResponse<List<PassengerAddressModel>>(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                // The failure is logged here, and then InternalError receives the same text
                // together with the exception.
                if (m_Log.IsErrorEnabled && gs.LogReadRequests)
                {
                    m_Log.Error("Could not get PassengerAddress", ex);
                }

                return InternalError("Could not get PassengerAddress", ex);
            }
        }
    }
}
