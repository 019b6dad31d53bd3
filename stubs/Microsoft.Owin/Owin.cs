// Small stand-in for Katana's Microsoft.Owin and Microsoft.Owin.Security, written for this project
// (Katana/OWIN packages are not available here). Only what the three *AuthorizationServerProvider
// classes use: a per-request context with request/response headers and a property bag, the form
// parameters, and the authentication ticket/properties. See OAuthWebApi.cs for how requests get here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Claims;

namespace Microsoft.Owin
{
    /// <summary>Header names are case-insensitive; several values of one header are joined with ",".</summary>
    public class HeaderDictionary : IEnumerable<KeyValuePair<string, string[]>>
    {
        private readonly Dictionary<string, string[]> _headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public bool ContainsKey(string key) => _headers.ContainsKey(key);

        public string this[string key]
        {
            get { return _headers.TryGetValue(key, out var v) ? string.Join(",", v) : null; }
            set { _headers[key] = new[] { value }; }
        }

        /// <summary>Adds values; values of an existing header are kept and the new ones appended.</summary>
        public void Add(string key, string[] values)
        {
            values = values ?? new string[0];
            _headers[key] = _headers.TryGetValue(key, out var old) ? Concat(old, values) : values;
        }

        private static string[] Concat(string[] a, string[] b)
        {
            var r = new string[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _headers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Form fields of the token request (names case-insensitive).</summary>
    public class ReadableStringCollection
    {
        private readonly IDictionary<string, List<string>> _values;

        public ReadableStringCollection(IDictionary<string, List<string>> values)
        {
            _values = values ?? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The value, several values joined with ",", or null when absent.</summary>
        public string Get(string key) => _values.TryGetValue(key, out var v) ? string.Join(",", v) : null;
    }

    public class OwinRequest
    {
        public HeaderDictionary Headers { get; } = new HeaderDictionary();
    }

    public class OwinResponse
    {
        public HeaderDictionary Headers { get; } = new HeaderDictionary();
    }

    /// <summary>One per token request; shared by the provider calls of that request.</summary>
    public class OwinContext
    {
        private readonly Dictionary<string, object> _environment = new Dictionary<string, object>();

        public OwinRequest Request { get; } = new OwinRequest();
        public OwinResponse Response { get; } = new OwinResponse();

        public T Get<T>(string key) => _environment.TryGetValue(key, out var v) && v is T t ? t : default(T);
        public OwinContext Set<T>(string key, T value) { _environment[key] = value; return this; }
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public AuthenticationProperties() : this(null) { }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public IDictionary<string, string> Dictionary { get; }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }

        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }
}
