// Small stand-in for the part of Katana's Microsoft.Owin.Security.OAuth middleware that this project
// relies on, written for this project as ASP.NET Web API pieces (no OWIN pipeline here):
//  - OAuthTokenEndpointHandler: the token endpoint (POST, form, grant_type=password), used as a route handler;
//  - OAuthBearerAuthenticationHandler: makes a valid "Authorization: Bearer <token>" the request's principal;
//  - OAuthAccessToken: the signed token format;
//  - HttpConfiguration.UseOAuthAuthorizationServer(options) / UseOAuthBearerTokens(): registration.
// The app's start (WebApiConfig.Register, not this file) registers /token (SimpleAuthorizationServerProvider),
// /apptoken (AppAuthorizationServerProvider) and /accounttoken (AccountAuthorizationServerProvider),
// before its other routes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Linq;

namespace Microsoft.Owin.Security.OAuth
{
    /// <summary>
    /// Access token: base64url(JSON {"typ": authentication type, "iat"/"exp": Unix seconds, "c": [[claim type, value], ...]})
    /// + "." + base64url(HMAC-SHA256 of the first part), keyed with 32 random bytes made once per process.
    /// Tokens therefore stop being valid when the application restarts.
    /// </summary>
    public static class OAuthAccessToken
    {
        private static readonly byte[] Key = NewKey();

        private static byte[] NewKey()
        {
            var key = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
            return key;
        }

        public static string Protect(AuthenticationTicket ticket, DateTimeOffset issuedUtc, DateTimeOffset expiresUtc)
        {
            // Unlike Katana's ticket format, which serializes the ticket's properties, each
            // claim's value type and issuers, and the identity's name and role claim types, this
            // token keeps only the authentication type and the claim types and values. Unprotect
            // therefore gives back empty properties and an identity with the default name and role
            // claim types.
            var payload = new JObject
            {
                ["typ"] = ticket.Identity.AuthenticationType,
                ["iat"] = issuedUtc.ToUnixTimeSeconds(),
                ["exp"] = expiresUtc.ToUnixTimeSeconds(),
                ["c"] = new JArray(ticket.Identity.Claims.Select(c => new JArray(c.Type, c.Value))),
            };
            var body = Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Newtonsoft.Json.Formatting.None)));
            return body + "." + Base64Url(Sign(body));
        }

        /// <summary>The ticket carried by the token, or null when it is malformed, forged or expired.</summary>
        public static AuthenticationTicket Unprotect(string token)
        {
            try
            {
                var parts = (token ?? "").Split('.');
                if (parts.Length != 2 || !FixedTimeEquals(Sign(parts[0]), FromBase64Url(parts[1]))) return null;
                var payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[0])));
                if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= (long)payload["exp"]) return null;
                var identity = new ClaimsIdentity((string)payload["typ"]);
                foreach (JArray c in payload["c"]) identity.AddClaim(new Claim((string)c[0], (string)c[1]));
                return new AuthenticationTicket(identity, new AuthenticationProperties());
            }
            catch (Exception) { return null; }
        }

        private static byte[] Sign(string body)
        {
            using (var hmac = new HMACSHA256(Key)) return hmac.ComputeHash(Encoding.ASCII.GetBytes(body));
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            if (a.Length != b.Length) return false;
            var diff = 0;
            for (var i = 0; i < a.Length; i++) diff |= a[i] ^ b[i];
            return diff == 0;
        }

        private static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }
    }

    /// <summary>The token endpoint, as the handler of a Web API route.</summary>
    public class OAuthTokenEndpointHandler : HttpMessageHandler
    {
        private readonly OAuthAuthorizationServerOptions _options;

        public OAuthTokenEndpointHandler(OAuthAuthorizationServerOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var owin = new OwinContext();
            var headers = request.Content == null ? request.Headers : request.Headers.Concat(request.Content.Headers);
            foreach (var h in headers) owin.Request.Headers.Add(h.Key, h.Value.ToArray());

            var response = await HandleAsync(request, owin);

            foreach (var h in owin.Response.Headers)
                if (!response.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    response.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            response.Headers.CacheControl = new CacheControlHeaderValue { NoStore = true };
            response.Headers.Pragma.Add(new NameValueHeaderValue("no-cache"));
            return response;
        }

        private async Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request, OwinContext owin)
        {
            var mediaType = request.Content?.Headers.ContentType?.MediaType;
            // Katana by default ignores token requests over plain HTTP unless AllowInsecureHttp is
            // set; this stub has no such option and answers on any scheme.
            if (request.Method != HttpMethod.Post || !string.Equals(mediaType, "application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                return Error("invalid_request", "The token endpoint accepts only POST with application/x-www-form-urlencoded content.");

            var form = ParseForm(await request.Content.ReadAsStringAsync());
            var provider = _options.Provider ?? new OAuthAuthorizationServerProvider();

            var client = new OAuthValidateClientAuthenticationContext(owin, _options, form);
            await provider.ValidateClientAuthentication(client);
            if (client.HasError || !client.IsValidated)
                return Error(client.Error ?? "invalid_client", client.ErrorDescription);

            var grantType = form.Get("grant_type");
            // Only the password grant is served here. Katana also handles the authorization_code,
            // refresh_token and client_credentials grants, and custom grants through the provider.
            // Before the grant, Katana calls the provider's ValidateTokenRequest, which this stub
            // skips.
            if (grantType != "password")
                return Error(string.IsNullOrEmpty(grantType) ? "invalid_request" : "unsupported_grant_type", null);

            var grant = new OAuthGrantResourceOwnerCredentialsContext(owin, _options);
            await provider.GrantResourceOwnerCredentials(grant);
            if (grant.HasError || !grant.IsValidated || grant.Ticket?.Identity == null)
                return Error(grant.Error ?? "invalid_grant", grant.ErrorDescription);

            var tokenContext = new OAuthTokenEndpointContext(owin, _options, grant.Ticket);
            await provider.TokenEndpoint(tokenContext);

            var issued = DateTimeOffset.UtcNow;
            var body = new JObject
            {
                ["access_token"] = OAuthAccessToken.Protect(grant.Ticket, issued, issued + _options.AccessTokenExpireTimeSpan),
                ["token_type"] = "bearer",
                ["expires_in"] = (long)_options.AccessTokenExpireTimeSpan.TotalSeconds,
            };
            foreach (var p in tokenContext.AdditionalResponseParameters)
                body[p.Key] = p.Value == null ? JValue.CreateNull() : JToken.FromObject(p.Value);
            return Json(HttpStatusCode.OK, body);
        }

        private static ReadableStringCollection ParseForm(string text)
        {
            var values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
                var value = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
                if (!values.TryGetValue(name, out var list)) values[name] = list = new List<string>();
                list.Add(value);
            }
            return new ReadableStringCollection(values);
        }

        private static HttpResponseMessage Error(string error, string description)
        {
            var body = new JObject { ["error"] = error };
            if (description != null) body["error_description"] = description;
            return Json(HttpStatusCode.BadRequest, body);
        }

        private static HttpResponseMessage Json(HttpStatusCode status, JObject body) => new HttpResponseMessage(status)
        {
            Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json"),
        };
    }

    /// <summary>
    /// On "Authorization: Bearer &lt;token&gt;" with a valid, unexpired token, sets the request context's principal,
    /// Thread.CurrentPrincipal and HttpContext.Current.User to the token's identity; otherwise leaves the request anonymous.
    /// </summary>
    public class OAuthBearerAuthenticationHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var auth = request.Headers.Authorization;
            if (auth != null && string.Equals(auth.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(auth.Parameter))
            {
                var ticket = OAuthAccessToken.Unprotect(auth.Parameter.Trim());
                if (ticket != null)
                {
                    var principal = new ClaimsPrincipal(ticket.Identity);
                    var requestContext = request.GetRequestContext();
                    if (requestContext != null) requestContext.Principal = principal;
                    Thread.CurrentPrincipal = principal;
                    if (System.Web.HttpContext.Current != null) System.Web.HttpContext.Current.User = principal;
                }
            }
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>Registration, in WebApiConfig.Register (needs using Microsoft.Owin.Security.OAuth).</summary>
    public static class OAuthHttpConfigurationExtensions
    {
        /// <summary>Maps a route for options.TokenEndpointPath (e.g. "/token") answered by an OAuthTokenEndpointHandler.
        /// Call before mapping the app's other routes.</summary>
        public static HttpConfiguration UseOAuthAuthorizationServer(this HttpConfiguration config, OAuthAuthorizationServerOptions options)
        {
            if (options == null || string.IsNullOrWhiteSpace(options.TokenEndpointPath))
                throw new ArgumentException("TokenEndpointPath is required.", nameof(options));
            var template = options.TokenEndpointPath.Trim().TrimStart('/');
            config.Routes.MapHttpRoute("OAuthToken_" + template, template, null, null, new OAuthTokenEndpointHandler(options));
            return config;
        }

        /// <summary>Adds the bearer token handler to config.MessageHandlers (once).</summary>
        public static HttpConfiguration UseOAuthBearerTokens(this HttpConfiguration config)
        {
            if (!config.MessageHandlers.OfType<OAuthBearerAuthenticationHandler>().Any())
                config.MessageHandlers.Add(new OAuthBearerAuthenticationHandler());
            return config;
        }
    }
}
