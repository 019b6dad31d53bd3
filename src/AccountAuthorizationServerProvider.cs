/*
 * Authenticates customers at the OAuth token endpoint by username, password and account number,
 * and returns their account details alongside the token. ValidateClientAuthentication hashes the
 * password, looks the account up through AuthRepository, rejects unknown or inactive accounts, and
 * keeps the found IdentityAccountUser in the per-request OWIN environment under AccountUserKey.
 * GrantResourceOwnerCredentials reads it back from there to build the ticket's claim and string
 * properties, and TokenEndpoint copies those properties into the JSON token response. The three
 * overrides share state only through that per-request entry, so they depend on the OAuth
 * middleware calling them in this order.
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
    public class AccountAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// Key of the per-request OWIN environment entry that carries the validated account from
        /// ValidateClientAuthentication to GrantResourceOwnerCredentials; both methods must use the
        /// same string or the grant step finds nothing.
        /// </summary>
        private const string AccountUserKey = "JalneNia.CustomerBookingAPI.AccountUser";

        public override async Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            // Set before any check, so rejected requests carry the header as well as successful
            // ones.
            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new[] { "*" });

            // A missing User-Agent becomes an empty string, which AuthRepository treats as no user
            // agent and leaves out of its log line.
            var user_agent = context.OwinContext.Request.Headers.ContainsKey("User-Agent")
                ? context.OwinContext.Request.Headers["User-Agent"]
                : "";

            IdentityAccountUser identityAccountUser = null;
            string encPassword = null;
            // Any of these form parameters is null when the client omits it; username and
            // AccountNumber are passed to the repository as given, even when null.
            var usr = context.Parameters.Get("username");
            var pwd = context.Parameters.Get("password");
            var acn = context.Parameters.Get("AccountNumber");
            // The password is trimmed and then hashed with the fixed salt, so only the hash
            // reaches the repository and " pw " and "pw" give the same hash; with no password
            // parameter encPassword stays null.
            if (pwd != null)
            {
                encPassword = SLib.Security.TransCrypt.ComputeHash(pwd.Trim(), SLib.Security.TransCrypt.HashAlgorithmEnum.SHA1, "JalneNia");
            }

            // Any exception from the lookup becomes a database_error carrying the exception
            // message, and the method returns without calling Validated, so the request is
            // rejected.
            try
            {
                using (AuthRepository rep = new AuthRepository())
                {
                    identityAccountUser = await rep.FindAccountUser(usr, encPassword, acn, user_agent);
                }
            }
            catch (Exception ex)
            {
                context.SetError("database_error", $"Database Exception: {ex.Message}");
                return;
            }
            // Null means no account matched the three values; the inactive check comes after it,
            // so the not-active message is given only for an account that exists.
            if (identityAccountUser == null)
            {
                context.SetError("invalid_grant", "The username or password or accountNumber is incorrect.");
                return;
            }
            if (!identityAccountUser.IsActive)
            {
                context.SetError("invalid_grant", $"The client linked to username {usr} is not active.");
                return;
            }

            // Stored only after every check has passed, so GrantResourceOwnerCredentials can count
            // on a matched, active account for this request.
            context.OwinContext.Set(AccountUserKey, identityAccountUser);

            // Marks the client as validated; if Validated throws, its message is reported as an
            // api_key error instead of escaping the method.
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
        /// Builds the access ticket from the account stored by ValidateClientAuthentication and
        /// depends on that entry being present in the same request. The only claim is the client id
        /// as Sid; the account fields travel as string properties for TokenEndpoint to echo back.
        /// </summary>
        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            var identityAccountUser = context.OwinContext.Get<IdentityAccountUser>(AccountUserKey);
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);
            identity.AddClaim(new Claim(ClaimTypes.Sid, identityAccountUser.ClientId.ToString()));


            // Each value is turned into a string; a null nullable number or date gives an empty
            // string, so ClientId 42 becomes "42" and a missing DateOfBirth becomes "".
            // DateOfBirth is formatted with the current culture.
            var authenticationProperties = new Dictionary<string, string>
            {
                {
                    "ClientId", identityAccountUser.ClientId.ToString()
                },
                {
                   "Code", identityAccountUser.Code.ToString()
                },
                {
                    "AccountNumber", identityAccountUser.AccountNumber.ToString()
                },
                {
                    "PhoneNo", identityAccountUser.PhoneNo.ToString()
                },
                {
                    "MobileNo", identityAccountUser.MobileNo.ToString()
                },
                {
                    "Email", identityAccountUser.Email.ToString()
                },
                {
                    "ContactName", identityAccountUser.ContactName.ToString()
                },
                {
                    "Login", identityAccountUser.Login.ToString()
                },
                {
                    "FirstName", identityAccountUser.FirstName.ToString()
                },
                {
                    "LastName", identityAccountUser.LastName.ToString()
                },
                {
                    "DateOfBirth", identityAccountUser.DateOfBirth.ToString()
                },
                {
                    "Description", identityAccountUser.Description.ToString()
                },
                {
                    "IsActive", identityAccountUser.IsActive.ToString()
                },
                {
                    "RefPort", identityAccountUser.RefPort.ToString()
                },
                {
                   "UserId", identityAccountUser.UserId.ToString()
                },
                {
                    "BookingApiKey", identityAccountUser.BookingApiKey.ToString()
                },
                {
                    "RefContactRole", identityAccountUser.RefContactRole.ToString()
                }
            };

            // Wrapping the dictionary lets the properties travel with the ticket to TokenEndpoint.
            var properties = new AuthenticationProperties(authenticationProperties);
            var ticket = new AuthenticationTicket(identity, properties);
            context.Validated(ticket);
        }

        /// <summary>
        /// Runs just before the token response is written and copies each of the 17 properties set
        /// by GrantResourceOwnerCredentials into the response JSON under the same name. Each key is
        /// checked first, so a ticket without it simply omits that field.
        /// </summary>
        public override Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            if (context.Properties.Dictionary != null)
            {
                if (context.Properties.Dictionary.ContainsKey("ClientId"))
                {
                    context.AdditionalResponseParameters.Add("ClientId", context.Properties.Dictionary["ClientId"]);
                }
                if (context.Properties.Dictionary.ContainsKey("Code"))
                {
                    context.AdditionalResponseParameters.Add("Code", context.Properties.Dictionary["Code"]);
                }
                if (context.Properties.Dictionary.ContainsKey("AccountNumber"))
                {
                    context.AdditionalResponseParameters.Add("AccountNumber", context.Properties.Dictionary["AccountNumber"]);
                }
                if (context.Properties.Dictionary.ContainsKey("PhoneNo"))
                {
                    context.AdditionalResponseParameters.Add("PhoneNo", context.Properties.Dictionary["PhoneNo"]);
                }
                if (context.Properties.Dictionary.ContainsKey("MobileNo"))
                {
                    context.AdditionalResponseParameters.Add("MobileNo", context.Properties.Dictionary["MobileNo"]);
                }
                if (context.Properties.Dictionary.ContainsKey("Email"))
                {
                    context.AdditionalResponseParameters.Add("Email", context.Properties.Dictionary["Email"]);
                }
                if (context.Properties.Dictionary.ContainsKey("ContactName"))
                {
                    context.AdditionalResponseParameters.Add("ContactName", context.Properties.Dictionary["ContactName"]);
                }
                if (context.Properties.Dictionary.ContainsKey("Login"))
                {
                    context.AdditionalResponseParameters.Add("Login", context.Properties.Dictionary["Login"]);
                }
                if (context.Properties.Dictionary.ContainsKey("FirstName"))
                {
                    context.AdditionalResponseParameters.Add("FirstName", context.Properties.Dictionary["FirstName"]);
                }
                if (context.Properties.Dictionary.ContainsKey("LastName"))
                {
                    context.AdditionalResponseParameters.Add("LastName", context.Properties.Dictionary["LastName"]);
                }
                if (context.Properties.Dictionary.ContainsKey("DateOfBirth"))
                {
                    context.AdditionalResponseParameters.Add("DateOfBirth", context.Properties.Dictionary["DateOfBirth"]);
                }
                if (context.Properties.Dictionary.ContainsKey("Description"))
                {
                    context.AdditionalResponseParameters.Add("Description", context.Properties.Dictionary["Description"]);
                }
                if (context.Properties.Dictionary.ContainsKey("IsActive"))
                {
                    context.AdditionalResponseParameters.Add("IsActive", context.Properties.Dictionary["IsActive"]);
                }
                if (context.Properties.Dictionary.ContainsKey("RefPort"))
                {
                    context.AdditionalResponseParameters.Add("RefPort", context.Properties.Dictionary["RefPort"]);
                }
                if (context.Properties.Dictionary.ContainsKey("UserId"))
                {
                    context.AdditionalResponseParameters.Add("UserId", context.Properties.Dictionary["UserId"]);
                }
                if (context.Properties.Dictionary.ContainsKey("BookingApiKey"))
                {
                    context.AdditionalResponseParameters.Add("BookingApiKey", context.Properties.Dictionary["BookingApiKey"]);
                }
                if (context.Properties.Dictionary.ContainsKey("RefContactRole"))
                {
                    context.AdditionalResponseParameters.Add("RefContactRole", context.Properties.Dictionary["RefContactRole"]);
                }

            }

            return base.TokenEndpoint(context);
        }

    }
}
