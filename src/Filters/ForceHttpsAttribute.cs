/*
 * Refuses any request not made over https by setting a 302 Found response with a JSON error body.
 * Setting the response here ends the request before the action runs, while https requests pass
 * through untouched.
 */
using System;
using System.Web;
using System.Web.Http.Filters;
using System.Net.Http;
using System.Net;
using System.Web.Http.Controllers;
using System.Security.Claims;

namespace JalneNia.CustomerBookingAPI.Filters
{
    /// <summary>
    /// create internal filter attribute
    /// </summary>
    public class ForceHttpsAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext.Request.RequestUri.Scheme != Uri.UriSchemeHttps)
            {
                actionContext.Response = actionContext.Request
                    .CreateResponse(HttpStatusCode.Found, new { error = "invalid_scheme", error_description = "Https is required to do the request" });
            }
        }
    }
}
