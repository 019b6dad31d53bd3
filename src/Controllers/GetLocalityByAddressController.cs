/*
 * Serves a POST that looks up the localities matching a street address. Post rejects a missing
 * body, or a null Address, City or State, through InvalidParameterValue. Otherwise it hands the
 * body to GetLocalityByAddress, which fetches the list from DataProvider, optionally logs it under
 * the shared Settings flags, and returns it with 200. Lookup failures are logged and turned into
 * InternalError with a fixed message. Anything else thrown in Post gets InternalError without one.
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

namespace JalneNia.CustomerBookingAPI.Controllers
{
    /// <summary>
    /// Returns locality corresponding to an address
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class GetLocalityByAddressController : BaseController
    {
        /// <summary>
        /// All requests to this controller share this logger, and the type name read by reflection
        /// labels its entries.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] LocalityByAddressBodyModel localityByAddressBody)
        {
            try
            {
                if (localityByAddressBody == null)
                {
                    return InvalidParameterValue("Invalid or empty LocalityByAddressBody");
                }

                // The three field checks test only for null, so empty strings reach the lookup.
                // The first null field, in the order Address, City, State, decides which message
                // is returned.
                if (localityByAddressBody.Address == null)
                {
                    return InvalidParameterValue("Invalid or empty Address");
                }
                if (localityByAddressBody.City == null)
                {
                    return InvalidParameterValue("Invalid or empty City");
                }
                if (localityByAddressBody.State == null)
                {
                    return InvalidParameterValue("Invalid or empty State");
                }                

                return await GetLocalityByAddress(localityByAddressBody);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetLocalityByAddress(LocalityByAddressBodyModel localityByAddressBody)
        {
            Settings gs = Settings.Instance;

            // Logging needs both the logger's debug level and Settings.LogReadRequests to be on.
            // If either is off, nothing is written here.
            if (m_Log.IsDebugEnabled && gs.LogReadRequests)
            {
                m_Log.DebugFormat("GetLocalityByAddress");
            }

            try
            {
                List<LocalityByAddressModel> localityResults = await DataProvider.GetLocalityByAddress(localityByAddressBody);

                if (m_Log.IsDebugEnabled && gs.LogReadRequests)
                {
                    if (gs.LogDetailed)
                    {
                        m_Log.DebugFormat("<== GetRequests result for locality by address: {0}", JsonConvert.SerializeObject(localityResults, Formatting.Indented), false);
                    }
                }

                return Request.CreateResponse<List<LocalityByAddressModel>>(HttpStatusCode.OK, localityResults);
            }
            catch (Exception ex)
            {
                // The error is logged only when LogReadRequests is also on. With it off, the
                // failure shows up only in the response.
                if (m_Log.IsErrorEnabled && gs.LogReadRequests)
                {
                    m_Log.Error("Could not get locality by address.", ex);
                }

                return InternalError("Could not get locality by address.", ex);
            }
        }
    }
}
