/*
 * Authenticates users at the OAuth token endpoint in one of two ways chosen per request: username
 * and hashed password with an optional key, or username with app id, app key and API key.
 * ValidateClientAuthentication picks the path, looks the user up through AuthRepository, rejects
 * unknown or inactive users and stores the IdentityUser under UserKey in the per-request OWIN
 * environment. GrantResourceOwnerCredentials reads it back to build the ticket, and TokenEndpoint
 * echoes six of its properties in the token response, renaming two.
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
    public class SimpleAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// Salt for the password hash; it equals the literal the account provider uses, so both
        /// providers hash a given password the same way.
        /// </summary>
        private const string _pswdSalt = "JalneNia";
        private const string UserKey = "JalneNia.CustomerBookingAPI.User";

        public override async Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new[] { "*" });

            var user_agent = context.OwinContext.Request.Headers.ContainsKey("User-Agent")
                ? context.OwinContext.Request.Headers["User-Agent"]
                : "";

            IdentityUser user = null;
            string encPassword = null;
            var usr = context.Parameters.Get("username");
            var pwd = context.Parameters.Get("password");
            // The password is trimmed and then hashed, so only the hash reaches the repository; a
            // missing password leaves encPassword null.
            if (pwd != null)
            {
                encPassword = SLib.Security.TransCrypt.ComputeHash(pwd.Trim(), SLib.Security.TransCrypt.HashAlgorithmEnum.SHA1, _pswdSalt);
            }
            var key = context.Parameters.Get("key");
            var appId = context.Parameters.Get("appid");
            var appKey = context.Parameters.Get("appKey");
            var apiKey = context.Parameters.Get("apiKey");
            string key_Code = string.Empty;
            string api_Key = string.Empty;
            // key and apiKey get the same repair, turning spaces that form decoding made from '+'
            // back into pluses, e.g. "a b=" becomes "a+b="; missing values become empty strings.
            if (!string.IsNullOrEmpty(key))
            {
                key_Code = key.Replace(" ", "+");
            }
            if (!string.IsNullOrEmpty(apiKey))
            {
                api_Key = apiKey.Replace(" ", "+");
            }

            // The password path is taken when either appid or appKey is absent, so sending appid
            // alone still means password login; empty strings are not null and select the app
            // path.
            if (appId == null || appKey == null)
            {
                try
                {
                    using (AuthRepository rep = new AuthRepository())
                    {
                        user = await rep.FindUser(usr, encPassword, user_agent, key_Code);
                    }
                }
                catch (Exception ex)
                {
                    context.SetError("database_error", $"Database Exception: {ex.Message}");
                    return;
                }
                if (user == null)
                {
                    context.SetError("invalid_grant", "The user name or password is incorrect.");
                    return;
                }
                // Checked only after a match, so the not-active message is given only for a user
                // that exists.
                if (!user.IsActive)
                {
                    context.SetError("invalid_grant", $"The user {usr} is not active.");
                    return;
                }
            }
            else
            {
                // App path: username, app id, app key and API key together must identify the user;
                // the password is not passed here.
                try
                {
                    using (AuthRepository rep = new AuthRepository())
                    {
                        user = await rep.FindAppSecretUser(usr, appId, appKey, user_agent, api_Key);
                    }
                }
                catch (Exception ex)
                {
                    context.SetError("database_error", $"Database Exception: {ex.Message}");
                    return;
                }

                if (user == null)
                {
                    context.SetError("invalid_grant", "The username or appId or appKey is incorrect.");
                    return;
                }
                if (!user.IsActive)
                {
                    context.SetError("invalid_grant", $"The user linked to username {usr} is not active.");
                    return;
                }
            }
            // Reached from either path only after the null and active checks, so the stored user
            // is a matched, active one.
            context.OwinContext.Set(UserKey, user);
            // If Validated throws, its message is reported as an api_key error instead of escaping
            // the method.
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

        /// <summary>
        /// Relies on ValidateClientAuthentication having stored the user for this request. The Id
        /// becomes the Sid claim; Role and the other fields travel only as ticket properties, not
        /// as claims.
        /// </summary>
        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            var user = context.OwinContext.Get<IdentityUser>(UserKey);
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);
            identity.AddClaim(new Claim(ClaimTypes.Sid, user.Id.ToString()));

            // Id 42 gives "42"; ClientId is nullable, so a missing one becomes "".
            var authenticationProperties = new Dictionary<string, string>
            {
                {
                   "Id", user.Id.ToString()
                },
                {
                    "Login", user.Login.ToString()
                },
                {
                    "AccountNumber", user.AccountNumber.ToString()
                },
                {
                    "ClientId", user.ClientId.ToString()
                },
                {
                    "Email", user.Email.ToString()
                },
                {
                   "Role", user.Role.ToString()
                }
            };

            var properties = new AuthenticationProperties(authenticationProperties);
            var ticket = new AuthenticationTicket(identity, properties);
            context.Validated(ticket);
        }

        /// <summary>
        /// Copies the six ticket properties into the token JSON; Id and Login are renamed to
        /// user_id and login, and the others keep their names. A ticket without a given key simply
        /// omits that field.
        /// </summary>
        public override Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            if (context.Properties.Dictionary != null)
            {
                if (context.Properties.Dictionary.ContainsKey("Id"))
                {
                    context.AdditionalResponseParameters.Add("user_id", context.Properties.Dictionary["Id"]);
                }
                if (context.Properties.Dictionary.ContainsKey("Login"))
                {
                    context.AdditionalResponseParameters.Add("login", context.Properties.Dictionary["Login"]);
                }
                if (context.Properties.Dictionary.ContainsKey("AccountNumber"))
                {
                    context.AdditionalResponseParameters.Add("AccountNumber", context.Properties.Dictionary["AccountNumber"]);
                }
                if (context.Properties.Dictionary.ContainsKey("ClientId"))
                {
                    context.AdditionalResponseParameters.Add("ClientId", context.Properties.Dictionary["ClientId"]);
                }
                if (context.Properties.Dictionary.ContainsKey("Email"))
                {
                    context.AdditionalResponseParameters.Add("Email", context.Properties.Dictionary["Email"]);
                }
                if (context.Properties.Dictionary.ContainsKey("Role"))
                {
                    context.AdditionalResponseParameters.Add("Role", context.Properties.Dictionary["Role"]);
                }
            }

            return base.TokenEndpoint(context);
        }
    }
    /// <summary>
    /// User record returned by both lookup paths. Its ToString joins the fields after the names
    /// with no separators, so Login "u1", FirstName "A", LastName "B", active and everything else
    /// empty gives "IdentityUser [u1]: A B".
    /// </summary>
    public class IdentityUser
    {
        public long Id { get; set; }
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsActive { get; set; }
        public string BookingApiKey { get; set; }
        public long? RefUser { get; set; }
        public long? ClientId { get; set; }
        public string AccountNumber { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }

        public override string ToString()
        {
            return string.Format("IdentityUser [{0}]: {1} {2}{3}{4}{5}{6}{7}{8}{9}", Login, FirstName, LastName, IsActive ? "" : " Not Active", 
                BookingApiKey, RefUser, ClientId, AccountNumber,Email, Role);
        }
    }
}
