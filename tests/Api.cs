/*
 * Test helper that reaches the running program over HTTPS through one shared HttpClient, and
 * reaches its PostgreSQL database directly through Npgsql. Tests seed rows with Sql and Id, and
 * read or write encrypted and hashed values with Encrypt, Decrypt and Hash. NewAccount chains the
 * inserts a login needs, then fetches the bearer token that Get and Post attach. Every call blocks
 * on .Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace CustomerBookingAPI.Tests
{
    /// <summary>
    /// Talks to the running program over HTTPS (scripts/start.sh) and makes each test's own rows
    /// in its database.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Relative paths such as "token" resolve under this base only while it ends in a slash.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("CBAPI_URL") ?? "https://127.0.0.1:8443/";
        static readonly string ConnectionString = "Host=127.0.0.1;Username=customerbooking;Password=customerbooking;Database="
            + (Environment.GetEnvironmentVariable("CBAPI_DB") ?? "customerbooking");
        static readonly HttpClient Http;

        static Api()
        {
            // The program's certificate is self-signed, made at start.
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true };
            Http = new HttpClient(handler) { BaseAddress = new Uri(BaseUrl) };
        }

        /// <summary>
        /// Example: Unique("user") gives "user" plus 10 hex digits of a new GUID, so rows from
        /// different tests or runs stay apart.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>Runs SQL with @p0, @p1... parameters and returns the first column of the first row.</summary>
        public static object Sql(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                // Values bind by position, values[0] to @p0 and so on, and a null goes in as
                // DBNull.Value.
                for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Meant for INSERT ... RETURNING id. A statement that returns no row gives null, which
        /// converts to 0.
        /// </summary>
        public static long Id(string sql, params object[] values) => Convert.ToInt64(Sql(sql, values));

        /// <summary>The EncryptionKey of src/Web.config, which the program encrypts with.</summary>
        public static readonly string EncryptionKey = ReadKey();

        static string ReadKey()
        {
            var dir = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "src", "Web.config"))) dir = dir.Parent;
            var config = new System.Xml.XmlDocument();
            config.Load(System.IO.Path.Combine(dir.FullName, "src", "Web.config"));
            // A missing EncryptionKey entry makes .Value throw inside the static initializer, so
            // no member of Api can be used at all.
            return config.SelectSingleNode("//appSettings/add[@key='EncryptionKey']/@value").Value;
        }

        // AES as the program does it: key = SHA-256 of the key text, a random IV leading the base64 result.
        static Aes NewAes(string key)
        {
            var aes = Aes.Create();
            // The key is the 32-byte SHA-256 digest of the key text, which makes this AES-256.
            // Aes.Create has already picked a random IV.
            using (var sha = SHA256.Create()) aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }

        public static string Encrypt(string text)
        {
            using (var aes = NewAes(EncryptionKey))
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                // Example: a 5-byte text pads to one 16-byte block. With the IV in front that is
                // 32 bytes, or 44 base64 characters.
                return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(bytes, 0, bytes.Length)).ToArray());
            }
        }

        public static string Decrypt(object text, string key = null)
        {
            // Takes object so a database value or a JSON token can be passed straight in. Its
            // ToString text must be the base64.
            var data = Convert.FromBase64String(text.ToString());
            using (var aes = NewAes(key ?? EncryptionKey))
            {
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        public static string Hash(string password)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes("JalneNia" + password)).Select(b => b.ToString("x2")));
        }

        /// <summary>A new port, client and contact (login and password "Secret123") of the test's own.</summary>
        public static Account NewAccount()
        {
            var a = new Account { Login = Unique("user"), AccountNo = Unique("ACC"), ApiKey = Unique("key") };
            // The port comes first because the client references it through refport. Then come the
            // client, a new role, and the contact that references both.
            a.PortId = Id("INSERT INTO port (code, description) VALUES (@p0, @p0) RETURNING id", Unique("P"));
            a.ClientId = Id("INSERT INTO client (code, description, accountno, bookingapikey, refport) VALUES (@p0, 'Test client', @p0, @p1, @p2) RETURNING id", a.AccountNo, a.ApiKey, a.PortId);
            var role = Id("INSERT INTO contactrole (description) VALUES ('Booker') RETURNING id");
            // Placeholders follow the order of the values, so the role id is @p3. The login is
            // also stored as the email.
            a.ContactId = Id("INSERT INTO contact (refclient, refcontactrole, firstname, lastname, email, login, password) VALUES (@p0, @p3, 'Test', 'User', @p1, @p1, @p2) RETURNING id", a.ClientId, a.Login, Hash("Secret123"), role);
            // A failed login leaves no access_token, so the indexer gives null and ToString
            // throws.
            a.Token = Token("token", $"username={a.Login}&password=Secret123")["access_token"].ToString();
            return a;
        }

        public static JObject Token(string path, string form)
        {
            // The status code is not checked. A reply that is not a JSON object makes
            // JObject.Parse throw.
            var response = Http.PostAsync(path, new StringContent("grant_type=password&" + form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public static (HttpStatusCode Status, JToken Body) Send(HttpMethod method, string path, object body = null, string token = null, string mediaType = "application/json")
        {
            var request = new HttpRequestMessage(method, path);
            if (token != null) request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            // A string body goes unchanged, so tests can send raw or malformed JSON. Anything else
            // is serialized with Json.NET.
            if (body != null) request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, mediaType);
            var response = Http.SendAsync(request).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            // An empty reply body gives null instead of a token.
            return (response.StatusCode, string.IsNullOrEmpty(text) ? null : JToken.Parse(text));
        }

        public static (HttpStatusCode Status, JToken Body) Get(string path, string token) => Send(HttpMethod.Get, path, null, token);
        /// <summary>
        /// A null body is sent as the text null, so a POST always carries content.
        /// </summary>
        public static (HttpStatusCode Status, JToken Body) Post(string path, object body, string token) => Send(HttpMethod.Post, path, body ?? "null", token);
    }

    public class Account
    {
        public string Login, AccountNo, ApiKey, Token;
        public long PortId, ClientId, ContactId;
    }
}
