/*
 * Serves a GET endpoint that returns the subscription level list from
 * DataProvider.GetSubscriptionLevelList as HTTP 200. Get delegates to GetSubscriptionLevel and
 * catches whatever escapes it. The inner method reads Settings once, logs, fetches the list, and
 * turns a fetch failure into a logged InternalError response.
 */
using SLib.Logger;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class SubscriptionLevelController : BaseController
    {
        /// <summary>
        /// Static, so it is created once per class; DeclaringType here resolves to
        /// SubscriptionLevelController, so each entry is tagged with this controller's type.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                return await GetSubscriptionLevel();
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> GetSubscriptionLevel()
        {
            Settings settings = Settings.Instance;

            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
            {
                m_Log.DebugFormat("GetSubscriptionLevel");
            }

            // Only the fetch, the result logging and the response building are covered here; a
            // Settings.Instance failure above is caught by Get, with no message.
            try
            {
                List<SubscriptionLevelModel> subscriptionLevels = await DataProvider.GetSubscriptionLevelList();

                // Serializing the whole list costs time, so it happens only when all three
                // switches are on.
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                {
                    m_Log.DebugFormat("<== GetRequests result for subscriptionLevel: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(subscriptionLevels, Newtonsoft.Json.Formatting.Indented), false);
                }

                return Request.CreateResponse(HttpStatusCode.OK, subscriptionLevels);
            }
            catch (Exception ex)
            {
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                {
                    m_Log.Error("Could not get subscription level list", ex);
                }

                return InternalError("Could not get subscription level list", ex);
            }
        }
    }
}
