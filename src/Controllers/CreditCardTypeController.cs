/*
 * Serves credit card types from the data provider, either all of them or filtered by a
 * description. Both public actions delegate to one private method. Get passes a null description
 * and GetByDescription passes the caller's value. The private method logs the request, fetches the
 * list, returns it with 200 and turns a failed fetch into a logged InternalError.
 */
using Newtonsoft.Json;
using SLib.Logger;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Filters;

namespace JalneNia.CustomerBookingAPI.Controllers
{
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class CreditCardTypeController : BaseController
    {
        #region Private Variables
        /// <summary>
        /// Logger keyed by this class's type.
        /// </summary>
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType); 
        #endregion


        public async Task<System.Net.Http.HttpResponseMessage> Get()
        {
            try
            {
                return await GetCreditCardType();
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        /// <summary>
        /// Under Web API's naming convention the "Get" prefix makes this a GET action, and
        /// description binds from the request.
        /// </summary>
        public async Task<System.Net.Http.HttpResponseMessage> GetByDescription(string description)
        {
            try
            {
                return await GetCreditCardType(description);
            }
            catch (Exception ex)
            {
                return this.InternalError(null, ex);
            }
        }
        /// <summary>
        /// A null description is what Get sends, and it is passed unchanged to
        /// GetCreditCardTypeList.
        /// </summary>
        private async Task<System.Net.Http.HttpResponseMessage> GetCreditCardType(string description = null)
        {
            var settings = Settings.Instance;
            // With read logging on, both this entry and the next are written for each call.
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                m_Log.DebugFormat("GetCreditCardType(description:{0})", description);
            if (m_Log.IsDebugEnabled && settings.LogReadRequests)
                m_Log.DebugFormat("GetCreditCardType");
            try
            {
                // The result is serialized in full into the log only when detailed logging is also
                // on.
                var Result = await DataProvider.GetCreditCardTypeList(description);
                if (m_Log.IsDebugEnabled && settings.LogReadRequests && settings.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for CreditCardType: {0}", JsonConvert.SerializeObject(Result, Formatting.Indented), false);
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, Result);
            }
            catch (Exception e)
            {
                // Logging depends on the settings, but the InternalError response does not.
                if (m_Log.IsErrorEnabled && settings.LogReadRequests)
                    m_Log.Error("Could not get CreditCardType", e);
                return this.InternalError("Could not get CreditCardType", e);
            }
        }
    }
}
