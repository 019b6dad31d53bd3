/*
 * Sets up the Web API at start: three token endpoints, each issuing one-day bearer tokens through
 * its own authorization server provider, then the handler that turns a bearer token into the
 * request's user, a compressed-request handler, a global exception filter and the default
 * api/{controller}/{id} route.
 */
using System;
using System.Web.Http;
using Microsoft.Owin.Security.OAuth;
using JalneNia.CustomerBookingAPI.Filters;

namespace JalneNia.CustomerBookingAPI
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.UseOAuthAuthorizationServer(new OAuthAuthorizationServerOptions { TokenEndpointPath = "/token", Provider = new SimpleAuthorizationServerProvider(), AccessTokenExpireTimeSpan = TimeSpan.FromDays(1) });
            config.UseOAuthAuthorizationServer(new OAuthAuthorizationServerOptions { TokenEndpointPath = "/apptoken", Provider = new AppAuthorizationServerProvider(), AccessTokenExpireTimeSpan = TimeSpan.FromDays(1) });
            config.UseOAuthAuthorizationServer(new OAuthAuthorizationServerOptions { TokenEndpointPath = "/accounttoken", Provider = new AccountAuthorizationServerProvider(), AccessTokenExpireTimeSpan = TimeSpan.FromDays(1) });
            // Added before CompressedRequestHandler, so it runs first on every request, token
            // requests included.
            config.UseOAuthBearerTokens();

            config.MessageHandlers.Add(new CompressedRequestHandler());
            config.Filters.Add(new ApiExceptionFilter());

            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }
}
