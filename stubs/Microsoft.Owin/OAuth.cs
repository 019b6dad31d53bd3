// Small stand-in for Katana's Microsoft.Owin.Security.OAuth, written for this project: the provider
// base class, its three contexts and the server options. The token endpoint that drives them is
// OAuthTokenEndpointHandler in OAuthWebApi.cs.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerOptions
    {
        /// <summary>Path of the token endpoint, e.g. "/token".</summary>
        public string TokenEndpointPath { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        /// <summary>Authentication type of the identities the provider creates (and of the token).</summary>
        public string AuthenticationType { get; set; } = "Bearer";
    }

    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult(0);
        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.FromResult(0);
        public virtual Task TokenEndpoint(OAuthTokenEndpointContext context) => Task.FromResult(0);
    }

    /// <summary>Common part of the contexts: the request's OwinContext, the options, validated/error state.</summary>
    public abstract class BaseValidatingContext
    {
        protected BaseValidatingContext(OwinContext owinContext, OAuthAuthorizationServerOptions options)
        {
            OwinContext = owinContext;
            Options = options;
        }

        public OwinContext OwinContext { get; }
        public OAuthAuthorizationServerOptions Options { get; }
        public bool IsValidated { get; private set; }
        public bool HasError => Error != null;
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public virtual bool Validated()
        {
            IsValidated = true;
            Error = ErrorDescription = null;
            return true;
        }

        /// <summary>Rejects the request; the endpoint answers 400 {"error","error_description"}.</summary>
        public void SetError(string error, string errorDescription = null)
        {
            IsValidated = false;
            Error = error ?? "invalid_request";
            ErrorDescription = errorDescription;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        public OAuthValidateClientAuthenticationContext(OwinContext owinContext, OAuthAuthorizationServerOptions options, ReadableStringCollection parameters)
            : base(owinContext, options)
        {
            Parameters = parameters;
        }

        /// <summary>The form fields of the token request.</summary>
        public ReadableStringCollection Parameters { get; }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(OwinContext owinContext, OAuthAuthorizationServerOptions options)
            : base(owinContext, options) { }

        public AuthenticationTicket Ticket { get; private set; }

        public bool Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            return ticket != null && Validated();
        }
    }

    public class OAuthTokenEndpointContext
    {
        public OAuthTokenEndpointContext(OwinContext owinContext, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket)
        {
            OwinContext = owinContext;
            Options = options;
            Identity = ticket.Identity;
            Properties = ticket.Properties;
        }

        public OwinContext OwinContext { get; }
        public OAuthAuthorizationServerOptions Options { get; }
        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
        /// <summary>Extra members of the JSON token response.</summary>
        public IDictionary<string, object> AdditionalResponseParameters { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
    }
}
