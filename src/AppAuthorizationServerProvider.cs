/*
 * Authenticates applications at the OAuth token endpoint by app id, app key and API key, and
 * issues a token whose only identity data is the app's Id. ValidateClientAuthentication looks the
 * app up through AuthRepository and stores the result in the per-request OWIN environment under
 * AppUserKey; GrantResourceOwnerCredentials reads it back to build the ticket. Unlike the account
 * and user providers, it makes no active check.
 */
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace JalneNia.CustomerBookingAPI
{
    public class AppAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        private const string AppUserKey = "JalneNia.CustomerBookingAPI.AppUser";

        public override async Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        { 
            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new[] { "*" });

            var user_agent = context.OwinContext.Request.Headers.ContainsKey("User-Agent")
                ? context.OwinContext.Request.Headers["User-Agent"]
                : "";

            IdentityAppUser appUser = null;
            var appid = context.Parameters.Get("appid");
            var appKey = context.Parameters.Get("appKey");
            var apiKey = context.Parameters.Get("apiKey");
            string api_Key = string.Empty;
            if (!string.IsNullOrEmpty(apiKey))
            {
                // In form-encoded bodies '+' decodes to a space, so a key sent unencoded arrives
                // with spaces; putting the pluses back turns "ab c=" into "ab+c=". A missing or
                // empty apiKey is passed on as an empty string.
                api_Key = apiKey.Replace(" ", "+");
            }

            try
            {
                using (AuthRepository rep = new AuthRepository())
                {
                    appUser = await rep.FindAppUser(appid, appKey, user_agent, api_Key);
                }
            }
            catch (Exception ex)
            {
                context.SetError("database_error", $"Database Exception: {ex.Message}");
                return;
            }
            // Null means no app matched the values; lookup failures have already returned a
            // database_error above.
            if (appUser == null)
            {
                context.SetError("invalid_grant", "The appId or appKey is incorrect.");
                return;
            }

            context.OwinContext.Set(AppUserKey, appUser);

            await Task.Run(() =>
           {
               try
               {
                   context.Validated();
               }
               catch (Exception ex)
               {
                   context.SetError("api_key", $"Invalid API Key: {ex.Message}");
               }
           });
        }

        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            var appUser = context.OwinContext.Get<IdentityAppUser>(AppUserKey);
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);
            identity.AddClaim(new Claim(ClaimTypes.Sid, appUser.Id.ToString()));

            var authenticationProperties = new Dictionary<string, string>
            {
                {
                    "Id", appUser.Id.ToString()
                }
            };

            var properties = new AuthenticationProperties(authenticationProperties);
            var ticket = new AuthenticationTicket(identity, properties);
            context.Validated(ticket);
        }

        /// <summary>
        /// Only delegates to the base, so the Id property is not copied into the token response
        /// here.
        /// </summary>
        public override Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            return base.TokenEndpoint(context);
        }
    }
}
