/*
 * Authenticates each request from its Authorization header, which carries a login and a password
 * joined by '&', by looking the user up through AuthRepository together with the User-Agent.
 * IsAuthorized parses the header and runs the asynchronous IsValidUser lookup synchronously. It
 * answers 500 when the lookup fails and 403 for an unknown or inactive user.
 */
using SLib.Logger;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace JalneNia.CustomerBookingAPI.Identity
{
    public class SimpleAuthorizationAttribute : AuthorizeAttribute
    {
        static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext == null)
            {
                m_Log.Error("HttpActionContext is null");
            }

            // IsAuthorized sets its own 403 or 500 response; the base 401 is only for a refusal without one.
            if (!IsAuthorized(actionContext) && actionContext.Response == null)
            {
                HandleUnauthorizedRequest(actionContext);
            }
        }

        protected override bool IsAuthorized(HttpActionContext context)
        {
            var userAgent = context.Request.Headers.UserAgent;

            IdentityUser userExists = null;

            try
            {
                string authHeader = string.Empty;

                // With a scheme such as "Basic user&pw", the parameter "user&pw" is used. A header
                // with only a scheme falls back to its whole text, and with no header the empty
                // string reaches IsValidUser, which rejects it.
                if (context.Request.Headers.Authorization != null
                    && context.Request.Headers.Authorization.Parameter != null)
                {
                    authHeader = context.Request.Headers.Authorization.Parameter;
                }
                else if (context.Request.Headers.Authorization != null)
                {
                    authHeader = context.Request.Headers.Authorization.ToString();
                }

                // Task.Run moves the lookup to a thread-pool thread before blocking on Result; any
                // exception from the lookup arrives wrapped and is caught below as a database
                // error.
                userExists = Task.Run(() => { return IsValidUser(authHeader, userAgent.ToString()); }).Result;

                if (userExists != null && userExists.IsActive)
                {
                    base.Users = userExists.Login;
                }
            }
            catch (Exception exc)
            {
                m_Log.Error("database_error", exc);

                // The reason phrase of the 500 response carries the exception message.
                context.Response = context.Request.CreateResponse(HttpStatusCode.InternalServerError);
                context.Response.ReasonPhrase = string.Format("Database Exception: {0}", exc.Message);
                return false;
            }

            if (userExists == null)
            {
                m_Log.Error("invalid_grant", new Exception("The user name or password is incorrect."));

                context.Response = context.Request.CreateResponse(HttpStatusCode.Forbidden);
                context.Response.ReasonPhrase = "The user name or password is incorrect.";
                return false;
            }

            if (!userExists.IsActive)
            {
                m_Log.Error("invalid_grant", new Exception(string.Format("The user {0} is not active.", userExists.FirstName)));

                context.Response = context.Request.CreateResponse(HttpStatusCode.Forbidden);
                context.Response.ReasonPhrase = string.Format("The user {0} is not active.", userExists.FirstName);
                return false;
            }

            return true;
        }

        async Task<IdentityUser> IsValidUser(string authHeader, string userAgent)
        {
            string login = string.Empty;
            string pwd = string.Empty;

            // Only the first '&' splits, so "user&p&w" gives login "user" and password "p&w". A
            // header without '&' returns null, which IsAuthorized turns into 403.
            int separator = authHeader.IndexOf('&');

            if (separator < 0)
            {
                return null;
            }

            login = authHeader.Substring(0, separator);
            pwd = authHeader.Substring(separator + 1);

            // The repository is disposed only after the awaited lookup completes.
            using (AuthRepository repo = new AuthRepository())
            {
                return await repo.FindUser(login, pwd, userAgent, null);
            }
        }

    }
}
