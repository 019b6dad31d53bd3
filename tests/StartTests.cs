/*
 * Tests of the public About endpoint, the three token grants and the port list. Each grant is
 * tried with the right and a wrong secret for a new account, and the port list is checked to
 * require a valid bearer token.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    public class StartTests
    {
        [Fact]
        public void AboutAnswersWithTheProjectName()
        {
            // About answers without any token.
            var (status, body) = Api.Get("api/About", null);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("CustomerBookingAPI", body.ToString());
        }

        [Fact]
        public void UserTokenCarriesTheAccountAndRefusesAWrongPassword()
        {
            var a = Api.NewAccount();
            // The test expects a new account's login to sign in with this password; the token
            // reply carries the client id and the account number.
            var good = Api.Token("token", $"username={a.Login}&password=Secret123");
            Assert.Equal(a.ClientId.ToString(), good["ClientId"].ToString());
            Assert.Equal(a.AccountNo, good["AccountNumber"].ToString());
            var bad = Api.Token("token", $"username={a.Login}&password=wrong");
            Assert.Equal("invalid_grant", bad["error"].ToString());
        }

        [Fact]
        public void AppTokenNeedsTheAppKey()
        {
            var a = Api.NewAccount();
            var appId = Api.Unique("app");
            Api.Sql("INSERT INTO appinfo (refcontact, appid, appkey) VALUES (@p0, @p1, 'app-key')", a.ContactId, appId);
            // App tokens are granted on an appid and appKey from appinfo instead of a login; a
            // wrong key gives invalid_grant.
            Assert.NotNull(Api.Token("apptoken", $"appid={appId}&appKey=app-key")["access_token"]);
            Assert.Equal("invalid_grant", Api.Token("apptoken", $"appid={appId}&appKey=wrong")["error"].ToString());
        }

        [Fact]
        public void AccountTokenGivesTheBookingApiKey()
        {
            var a = Api.NewAccount();
            // With the account number added, the reply also carries the account's BookingApiKey.
            var good = Api.Token("accounttoken", $"username={a.Login}&password=Secret123&AccountNumber={a.AccountNo}");
            Assert.Equal(a.ApiKey, good["BookingApiKey"].ToString());
            var bad = Api.Token("accounttoken", $"username={a.Login}&password=wrong&AccountNumber={a.AccountNo}");
            Assert.Equal("invalid_grant", bad["error"].ToString());
            // A contact without a role, of a client without a port, still signs in.
            Api.Sql("UPDATE contact SET refcontactrole = NULL WHERE id = @p0", a.ContactId);
            Api.Sql("UPDATE client SET refport = NULL WHERE id = @p0", a.ClientId);
            good = Api.Token("accounttoken", $"username={a.Login}&password=Secret123&AccountNumber={a.AccountNo}");
            Assert.Equal(a.ApiKey, good["BookingApiKey"].ToString());
        }

        [Fact]
        public void TokenEndpointRefusesAnotherGrantType()
        {
            // A post with no body has no grant type, and the endpoint answers 400.
            var (status, body) = Api.Send(HttpMethod.Post, "token", null);
            Assert.Equal(HttpStatusCode.BadRequest, status);
        }

        [Fact]
        public void PortNeedsATokenAndListsThePorts()
        {
            var a = Api.NewAccount();
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Get("api/Port", null).Status);
            // Appending a character spoils the token, which is then refused with 401, the same as
            // no token at all.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Get("api/Port", a.Token + "x").Status);
            var (status, body) = Api.Get("api/Port", a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            // The list may hold other ports, so the test only requires the account's port to be
            // among them.
            Assert.Contains(body, p => (long)p["Id"] == a.PortId);
        }
    }
}
