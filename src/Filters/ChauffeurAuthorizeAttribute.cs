/*
 * Rejects a request unless the caller's Sid claim equals the chauffeurId route value, and answers
 * 401 with a JSON error body. OnAuthorization reads the claim from the thread principal.
 * IsResourceOwner compares it with the route data. HandleUnauthorizedRequest sets the response,
 * which stops the action from running.
 */
using System;
using System.Linq;
using System.Web;

using System.Web.Http.Filters;
using System.Net.Http;
using System.Net;
using System.Web.Http.Controllers;
using System.Threading;
using System.Security.Claims;

namespace JalneNia.CustomerBookingAPI.Filters
{
    /// <summary>
    /// create internal filter attribute
    /// </summary>
    public class ChauffeurAuthorizeAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var claimsPrincipal = (ClaimsPrincipal)Thread.CurrentPrincipal;

            // SingleOrDefault yields null when there is no Sid claim and throws if there are two
            // or more.
            var userName = claimsPrincipal.Claims
              .Where(c => c.Type == ClaimTypes.Sid)
              .Select(c => c.Value).SingleOrDefault();

            //check chauffeurId passed in the url and match with the chauffeur from claims
            if (!IsResourceOwner(userName, actionContext))
                HandleUnauthorizedRequest(actionContext);
        }

        private bool IsResourceOwner(string userName, HttpActionContext actionContext)
        {
            var routeData = actionContext.Request.GetRouteData();

            // A route without a chauffeurId value is refused, whatever the claim holds.
            return routeData.Values.ContainsKey("chauffeurId")
                && userName == routeData.Values["chauffeurId"] as string;
        }

        private void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            actionContext.Response = actionContext.Request
                .CreateResponse(HttpStatusCode.Unauthorized, new { error = "chauffeur_unauthorized", error_description = "The chauffeur is not authorized to do the request" });
        }
    }
}
