/*
 * Serves the contact-role list as JSON: the public Get action delegates to a private worker that
 * asks DataProvider for the roles and wraps them in a 200 response. Logging is gated both by the
 * logger's level and by the shared Settings flags, and a full dump of the result also needs
 * LogDetailed to be on.
 */
using Newtonsoft.Json;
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
    public class ContactRolesController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        
        public async Task<HttpResponseMessage> Get()
        {
            try
            {
                // Any exception that escapes the worker, such as one raised before its own try
                // block, is still turned into an error response here instead of propagating.
                return await GetContactRoles();
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        //===============================================================================
        private async Task<HttpResponseMessage> GetContactRoles()
        {
            Settings st = Settings.Instance;
            if (m_Log.IsDebugEnabled && st.LogReadRequests)
                m_Log.DebugFormat("GetContactRole");

            try
            {
                List<ContactRoleModel> contactRoleModelList = await DataProvider.GetContactRole();

                if (m_Log.IsDebugEnabled && st.LogReadRequests && st.LogDetailed)
                    m_Log.DebugFormat("<== GetRequests result for ContactRoles: {0}", JsonConvert.SerializeObject(contactRoleModelList, Newtonsoft.Json.Formatting.Indented), false);

                return Request.CreateResponse(HttpStatusCode.OK, contactRoleModelList);
            }
            catch (Exception ex)
            {
                // Errors are logged only when read-request logging is on, but the error response
                // is returned either way.
                if (m_Log.IsErrorEnabled && st.LogReadRequests)
                    m_Log.Error("Could not get ContactRoles", ex);

                return InternalError("Could not get ContactRoles", ex);
            }
        }
        
    }
}
