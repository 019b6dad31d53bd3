/*
 * Integration tests for the user, passenger, contact and address endpoints. Each test makes a
 * fresh account and seeds rows with raw SQL through the helpers, or through earlier API calls such
 * as RegisterUser. It then posts with the account's token and checks the JSON answer or the stored
 * columns. Ok wraps the calls expected to succeed. Sha512 repeats the password hash so stored
 * hashes can be compared, and the token endpoints are called to prove that saved credentials
 * really log in.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    /// <summary>Users, passengers, client contacts and addresses.</summary>
    public class UserTests
    {
        /// <summary>
        /// Fails with the path, status and body when the status is not 200, then returns the parsed
        /// answer so callers can index it or cast it straight to an id.
        /// </summary>
        static JToken Ok(string path, object body, string token)
        {
            var (status, result) = Api.Post(path, body, token);
            Assert.True(status == HttpStatusCode.OK, $"{path}: {status} {result}");
            return result;
        }

        // The hash RegisterUser, RegisterApp and AccountLogin compute.
        static string Sha512(string password)
        {
            // The salt string is placed before the password and the UTF-8 bytes are hashed. Each
            // of the 64 hash bytes becomes two lower-case hex digits, giving 128 characters.
            using (var sha = SHA512.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes("HASH_SALT_PLACEHOLDER" + password)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Registers through the API instead of SQL so the stored hash and the passenger come from
        /// the endpoint. The unique login also forms the local part of the e-mail address.
        /// </summary>
        static (long Id, string Login) Register(Account a, string password)
        {
            var login = Api.Unique("reg");
            var id = (long)Ok("api/RegisterUser", new { Email = login + "@example.com", FirstName = "Kim", LastName = "Lee", Phone = "0400",
                LoginName = login, Password = password, ClientId = a.ClientId, BookingApiKey = a.ApiKey }, a.Token)["UserId"];
            return (id, login);
        }

        /// <summary>
        /// A null contact makes a passenger of the client only, which the contact's passenger list
        /// must leave out. The email is the first name at example.com.
        /// </summary>
        static long Passenger(Account a, long? contact, string first, string last) =>
            Api.Id("INSERT INTO passenger (refclient, refcontact, firstname, lastname, email) VALUES (@p0, @p1, @p2, @p3, @p2 || '@example.com') RETURNING id",
                a.ClientId, contact, first, last);

        /// <summary>
        /// Each call inserts its own country and state, so no two suburbs share a state row.
        /// GetPassengerAddress reads the country back through this chain.
        /// </summary>
        static long Suburb(string name, string postcode)
        {
            var country = Api.Id("INSERT INTO country (code, description) VALUES ('AU', 'Australia') RETURNING id");
            var state = Api.Id("INSERT INTO state (code, description, refcountry) VALUES ('NSW', 'New South Wales', @p0) RETURNING id", country);
            return Api.Id("INSERT INTO suburb (description, postcode, refstate) VALUES (@p0, @p1, @p2) RETURNING id", name, postcode, state);
        }

        /// <summary>
        /// INSERT ... SELECT copies refclient from the passenger row, so the address belongs to the
        /// passenger's client. An unknown passenger id inserts nothing.
        /// </summary>
        static long Address(long passenger, long suburb, string line) =>
            Api.Id("INSERT INTO passengeraddress (refpassenger, refclient, refsuburb, addressline, addressdescription) SELECT id, refclient, @p1, @p2, 'Home' FROM passenger WHERE id = @p0 RETURNING id",
                passenger, suburb, line);

        [Fact]
        public void RegisterUserStoresTheContactWithItsHashAndAPassenger()
        {
            var a = Api.NewAccount();
            var (id, login) = Register(a, "Pass1");
            // The stored password must equal the salted hash, and the contact must carry the login
            // and client that were given.
            Assert.Equal(Sha512("Pass1"), Api.Sql("SELECT password FROM contact WHERE id = @p0 AND login = @p1 AND refclient = @p2", id, login, a.ClientId));
            // The passenger created along with the contact stores its names upper-cased.
            Assert.Equal("KIM LEE 0400", Api.Sql("SELECT firstname || ' ' || lastname || ' ' || phoneno FROM passenger WHERE refcontact = @p0", id));
        }

        [Fact]
        public void AccountLoginAcceptsARegisteredUsersPassword()
        {
            var a = Api.NewAccount();
            var (id, login) = Register(a, "Pass1");
            // Login goes by account number and password. The answer is the contact just
            // registered, with its client and login.
            var user = Ok("api/AccountLogin", new { AccountNumber = a.AccountNo, Password = "Pass1", BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal(id, (long)user["Id"]);
            Assert.Equal(a.ClientId, (long)user["ClientId"]);
            Assert.Equal(login, (string)user["Login"]);
        }

        [Fact]
        public void RegisterAppGivesAppCredentialsTheAppTokenAccepts()
        {
            var a = Api.NewAccount();
            var (id, login) = Register(a, "Pass1");
            var app = Ok("api/RegisterApp", new { UserName = login, Password = "Pass1", AppName = "Mine", BookingApiKey = a.ApiKey }, a.Token);
            // The app id and key are stored against the registered contact, and the apptoken grant
            // with that pair must yield an access token.
            Assert.Equal(id, Api.Id("SELECT refcontact FROM appinfo WHERE appid = @p0 AND appkey = @p1 AND appname = 'Mine'", (string)app["AppId"], (string)app["AppKey"]));
            Assert.NotNull(Api.Token("apptoken", $"appid={app["AppId"]}&appKey={app["AppKey"]}")["access_token"]);
        }

        [Fact]
        public void UserProfileShowsTheContactItsPassengerAddressesAndSubscriptions()
        {
            var a = Api.NewAccount();
            var p = Passenger(a, a.ContactId, "Test", "User");
            var address = Address(p, Suburb("Bondi", "2026"), "1 Beach Rd");
            // Two levels are stored as a tilde-delimited id string, and the profile must turn them
            // back into their descriptions, in order.
            var levels = $"~{Api.Id("INSERT INTO subscriptionlevel (description) VALUES ('Booking') RETURNING id")}~{Api.Id("INSERT INTO subscriptionlevel (description) VALUES ('News') RETURNING id")}~";
            Api.Sql("INSERT INTO pushnotification (refcontact, deviceinformation, delimitedsubscriptionlevelids, subscriptionstatus) VALUES (@p0, 'phone', @p1, 'On')", a.ContactId, levels);
            var profile = Ok("api/UserProfile", new { UserId = a.ContactId.ToString() }, a.Token);
            // PassengerId comes back as text, and Addresses as a bracketed id list inside one
            // string.
            Assert.Equal(p.ToString(), (string)profile["PassengerId"]);
            Assert.Equal(a.Login, (string)profile["Email"]);
            Assert.Equal($"[{address}]", (string)profile["Addresses"]);
            Assert.Equal(new[] { "Booking", "News" }, profile["PushNotificationSubscriptions"][0]["SubscriptionLevel"].ToObject<string[]>());
        }

        [Fact]
        public void UpdateProfileChangesTheContactAndItsPassenger()
        {
            var a = Api.NewAccount();
            var p = Passenger(a, a.ContactId, "Test", "User");
            // The contact keeps the names as given in contactname, while the linked passenger gets
            // them upper-cased.
            Assert.Equal("Success", (string)Ok("api/UpdateProfile", new { Id = a.ContactId, FirstName = "Jo", LastName = "Ng", Phone = "0411", Email = "jo@example.com", BookingApiKey = a.ApiKey }, a.Token));
            Assert.Equal("Jo Ng 0411 jo@example.com", Api.Sql("SELECT contactname || ' ' || phoneno || ' ' || email FROM contact WHERE id = @p0", a.ContactId));
            Assert.Equal("JO NG 0411", Api.Sql("SELECT firstname || ' ' || lastname || ' ' || phoneno FROM passenger WHERE id = @p0", p));
        }

        [Fact]
        public void CancelAccountDeactivatesTheContact()
        {
            var a = Api.NewAccount();
            var result = Ok("api/CancelAccount", new { UserId = a.ContactId, BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal("Success", (string)result["Result"]);
            // The contact is only flagged inactive, and a password grant for its login is then
            // refused with invalid_grant.
            Assert.Equal(false, Api.Sql("SELECT isactive FROM contact WHERE id = @p0", a.ContactId));
            Assert.Equal("invalid_grant", (string)Api.Token("token", $"username={a.Login}&password=Secret123")["error"]);
        }

        [Fact]
        public void PassengerListsTheContactsPassengersWithTheirAddressIds()
        {
            var a = Api.NewAccount();
            var p1 = Passenger(a, a.ContactId, "Ann", "Zed");
            var p2 = Passenger(a, a.ContactId, "Bob", "Abel");
            // This passenger belongs to the client but has no contact, so it must not appear in
            // the contact's list.
            Passenger(a, null, "Other", "Person");
            var suburb = Suburb("Bondi", "2026");
            var ad1 = Address(p1, suburb, "1 Beach Rd");
            var ad2 = Address(p1, suburb, "2 Beach Rd");
            var list = Ok("api/Passenger", new { UserId = a.ContactId, BookingApiKey = a.ApiKey }, a.Token);
            // Ann Zed comes before Bob Abel, so the list is not sorted by last name.
            Assert.Equal(new[] { p1, p2 }, list.Select(x => (long)x["PassengerId"]));
            // Address ids come back as strings, in creation order.
            Assert.Equal(new[] { ad1.ToString(), ad2.ToString() }, list[0]["Addresses"].ToObject<string[]>());
        }

        [Fact]
        public void AccountPassengersPagesThroughTheAccountsPassengers()
        {
            var a = Api.NewAccount();
            Passenger(a, null, "Cy", "Cole");
            Passenger(a, null, "Al", "Able");
            var last = Passenger(a, null, "Di", "Dunn");
            // Al Able is inserted second, yet the one passenger on page 2 is the third inserted,
            // so paging follows insertion rather than names. With 3 passengers at 2 per page there
            // are 2 pages.
            var page = Ok("api/AccountPassengers", new { ClientId = a.ClientId, UserId = a.ContactId, pageNumber = 2, pageSize = 2, BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal(last, (long)page["Data"].Single()["Id"]);
            Assert.Equal(3, (long)page["Pagination"]["TotalCount"]);
            Assert.Equal(2, (int)page["Pagination"]["TotalPages"]);
        }

        [Fact]
        public void SaveClientPassengerAddsThenEditsAPassenger()
        {
            var a = Api.NewAccount();
            var passenger = new JObject { ["RefClient"] = a.ClientId, ["MemberId"] = "M-7", ["FirstName"] = "Ann", ["LastName"] = "Zed",
                ["Email"] = "ann@example.com", ["StartDate"] = "2026-02-01T00:00:00", ["preferredVehicleType"] = "", ["IsPermanent"] = false };
            // Without Id the save inserts and answers with the new id. With Id set it updates that
            // row and answers with the same id.
            var id = (long)Ok("api/SaveClientPassenger", passenger, a.Token);
            passenger["Id"] = id;
            passenger["LastName"] = "Zedd";
            Assert.Equal(id, (long)Ok("api/SaveClientPassenger", passenger, a.Token));
            // MemberId is stored in code, and IsPermanent false shows as f.
            Assert.Equal("M-7 Ann Zedd 2026-02-01 f", Api.Sql("SELECT concat_ws(' ', code, firstname, lastname, startdate::date, ispermanent) FROM passenger WHERE id = @p0 AND refclient = @p1", id, a.ClientId));
        }

        [Fact]
        public void ClientAccountDetailsGivesTheKeysClient()
        {
            var a = Api.NewAccount();
            Api.Sql("UPDATE client SET defaultcontactname = 'Dana', defaultcontactemail = 'dana@example.com', state = 'NSW', clientspecialinstructions = 'Call first' WHERE id = @p0", a.ClientId);
            var details = Ok("api/ClientAccountDetails", new { ClientId = a.ClientId, BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal(a.ClientId, (long)details["Id"]);
            // The answer renames columns: defaultcontactname becomes contactName, and
            // clientspecialinstructions becomes adminInstructions.
            Assert.Equal("Dana dana@example.com NSW Call first", $"{details["contactName"]} {details["contactEmail"]} {details["State"]} {details["adminInstructions"]}");
        }

        [Fact]
        public void ClientContactsListsTheClientsContactsWithoutPasswords()
        {
            var a = Api.NewAccount();
            // A second contact with billing set; contacts come back in creation order.
            var other = Api.Id("INSERT INTO contact (refclient, login, password, billingflag) VALUES (@p0, @p1, 'hash', true) RETURNING id", a.ClientId, Api.Unique("c"));
            var contacts = Ok("api/ClientContacts", new { ClientId = a.ClientId, BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal(new[] { a.ContactId, other }, contacts.Select(c => (long)c["Id"]));
            Assert.True((bool)contacts[1]["BillingFlag"]);
            // Every contact's Password is null in the answer, although the second was stored with
            // one.
            Assert.All(contacts, c => Assert.Equal(JTokenType.Null, c["Password"].Type));
        }

        [Fact]
        public void SaveClientContactSavesALoginTheTokenEndpointAccepts()
        {
            var a = Api.NewAccount();
            var login = Api.Unique("sc");
            // faxNo is saved to the fascimileno column, as the later check shows.
            var contact = new JObject { ["RefClient"] = a.ClientId, ["FirstName"] = "Sam", ["Login"] = login, ["Password"] = "Hello9", ["faxNo"] = "0298" };
            var id = (long)Ok("api/SaveClientContact", contact, a.Token);
            contact["Id"] = id;
            // Saving again with a null Password keeps the first password, which the token grant at
            // the end proves.
            contact["Password"] = null;
            contact["FirstName"] = "Samuel";
            Assert.Equal(id, (long)Ok("api/SaveClientContact", contact, a.Token));
            Assert.Equal("Samuel 0298", Api.Sql("SELECT firstname || ' ' || fascimileno FROM contact WHERE id = @p0", id));
            Assert.NotNull(Api.Token("token", $"username={login}&password=Hello9")["access_token"]);
        }

        [Fact]
        public void AddressAddsEditsAndDeletesByItsAction()
        {
            var a = Api.NewAccount();
            var p = Passenger(a, a.ContactId, "Test", "User");
            var suburb = Suburb("Bondi", "2026");
            var body = new JObject { ["UserId"] = a.ContactId, ["PassengerId"] = p, ["Address"] = "1 Beach Rd", ["SuburbId"] = suburb, ["Postcode"] = "2026",
                ["Description"] = "Home", ["Action"] = "Add", ["BookingApiKey"] = a.ApiKey };
            // Action picks the operation. Add answers with the new address id, and Edit needs
            // AddressId.
            var id = (long)Ok("api/Address", body, a.Token);
            body["AddressId"] = id;
            body["Action"] = "Edit";
            body["Address"] = "2 Beach Rd";
            Assert.Equal(id, (long)Ok("api/Address", body, a.Token));
            Assert.Equal("2 Beach Rd", Api.Sql("SELECT addressline FROM passengeraddress WHERE id = @p0 AND refpassenger = @p1 AND isactive", id, p));
            body["Action"] = "Delete";
            // Delete only clears isactive, so the row stays and can still be read.
            Ok("api/Address", body, a.Token);
            Assert.Equal(false, Api.Sql("SELECT isactive FROM passengeraddress WHERE id = @p0", id));
        }

        [Fact]
        public void GetAddressesReadsTheAddressesById()
        {
            var a = Api.NewAccount();
            var p = Passenger(a, a.ContactId, "Test", "User");
            var suburb = Suburb("Bondi", "2026");
            var ad1 = Address(p, suburb, "1 Beach Rd");
            Address(p, suburb, "2 Beach Rd");
            var ad3 = Address(p, suburb, "3 Beach Rd");
            // Only the listed ids come back; the middle address, which was not asked for, is
            // skipped.
            var list = Ok("api/GetAddresses", new { Ids = new[] { ad1, ad3 } }, a.Token);
            Assert.Equal(new[] { "1 Beach Rd", "3 Beach Rd" }, list.Select(x => (string)x["Address"]));
            Assert.Equal(suburb, (long)list[0]["SuburbId"]);
        }

        [Fact]
        public void GetPassengerAddressListsThePassengersAddressesWithTheirSuburb()
        {
            var a = Api.NewAccount();
            var p = Passenger(a, null, "Test", "User");
            var suburb = Suburb("Manly", "2095");
            var id = Address(p, suburb, "9 Sea St");
            var list = Ok("api/GetPassengerAddress", new { PassengerId = p, BookingApiKey = a.ApiKey }, a.Token);
            var address = list.Single();
            Assert.Equal(id, (long)address["Id"]);
            Assert.Equal("9 Sea St 2095", $"{address["AddressLine"]} {address["PostCode"]}");
            // RefCountry is reached through the suburb's state, so it is compared against that
            // join.
            Assert.Equal(Api.Id("SELECT st.refcountry FROM suburb s JOIN state st ON st.id = s.refstate WHERE s.id = @p0", suburb), (long)address["RefCountry"]);
        }

        [Fact]
        public void SavePassengerAddressAddsThenEditsAnAddress()
        {
            var a = Api.NewAccount();
            var p = Passenger(a, null, "Test", "User");
            var bondi = Suburb("Bondi", "2026");
            var id = (long)Ok("api/SavePassengerAddress", new { RefPassenger = p, RefSuburb = bondi, AddressLine = "1 Beach Rd" }, a.Token);
            // The body sends no postcode. The stored 2095 after switching to Manly shows the
            // postcode is taken from the suburb, and refclient from the passenger.
            Assert.Equal(id, (long)Ok("api/SavePassengerAddress", new { Id = id, RefPassenger = p, RefSuburb = Suburb("Manly", "2095"), AddressLine = "9 Sea St" }, a.Token));
            Assert.Equal("9 Sea St 2095", Api.Sql("SELECT addressline || ' ' || postcode FROM passengeraddress WHERE id = @p0 AND refclient = @p1", id, a.ClientId));
        }

        // One harmless mistake per kind of check; {key}, {client}, {acc} and {login} are the account's.
        [Theory]
        [InlineData("api/RegisterUser", "null", 400, "Invalid or empty Register User Information")]
        [InlineData("api/RegisterUser", "{'ClientId':{client},'BookingApiKey':''}", 400, "Invalid or empty api key")]
        [InlineData("api/RegisterUser", "{'ClientId':0,'BookingApiKey':'{key}'}", 400, "Invalid or empty client id")]
        [InlineData("api/RegisterUser", "{'ClientId':{client},'LoginName':'{login}','Password':'x','FirstName':'a','LastName':'b','BookingApiKey':'{key}'}", 500, "already taken")]
        [InlineData("api/RegisterApp", "null", 400, "Invalid or empty registerAppModel")]
        [InlineData("api/AccountLogin", "{'AccountNumber':'{acc}','Password':'x','BookingApiKey':'wrong'}", 500, "Invalid API Key.")]
        [InlineData("api/AccountLogin", "{'AccountNumber':'{acc}','Password':'wrong','BookingApiKey':'{key}'}", 203, "Invalid account number or invalid password")]
        [InlineData("api/UserProfile", "{'UserId':''}", 400, "Invalid or empty Profile")]
        [InlineData("api/UpdateProfile", "{'FirstName':'a','LastName':'b','BookingApiKey':'{key}'}", 500, "Contact id cannot be null or zero")]
        [InlineData("api/CancelAccount", "{'UserId':0,'BookingApiKey':'{key}'}", 400, "Invalid or empty user id")]
        [InlineData("api/Passenger", "{'UserId':1,'BookingApiKey':'wrong'}", 500, "Invalid API Key.")]
        [InlineData("api/AccountPassengers", "{'ClientId':{client},'UserId':0,'pageSize':5000,'BookingApiKey':'{key}'}", 400, "userId must be a positive number., Page size must be between 1 and 2000.")]
        [InlineData("api/AccountPassengers", "null", 400, "Invalid or empty PassengersByClient")]
        [InlineData("api/SaveClientPassenger", "{'RefClient':0,'Email':'nope'}", 400, "RefClient must be a positive number, Invalid email format")]
        [InlineData("api/SaveClientPassenger", "{'Id':999999999,'RefClient':{client}}", 500, "Passenger 999999999 does not exist.")]
        [InlineData("api/ClientAccountDetails", "{'ClientId':{client},'BookingApiKey':''}", 400, "API Key is required.")]
        [InlineData("api/ClientAccountDetails", "{'ClientId':{client},'BookingApiKey':'wrong'}", 500, "Invalid API key.")]
        [InlineData("api/ClientContacts", "{'BookingApiKey':'{key}'}", 400, "Client ID is required.")]
        [InlineData("api/SaveClientContact", "{'RefClient':{client},'Login':'{login}'}", 500, "is already taken.")]
        [InlineData("api/Address", "{'AddressId':1,'Action':'Rename','BookingApiKey':'{key}'}", 500, "Unknown action Rename")]
        [InlineData("api/Address", "{'AddressId':999999999,'Action':'Delete','BookingApiKey':'{key}'}", 500, "Address 999999999 does not exist.")]
        [InlineData("api/GetAddresses", "{}", 400, "Invalid or empty addressModel")]
        [InlineData("api/GetPassengerAddress", "{'PassengerId':1,'BookingApiKey':'wrong'}", 500, "Invalid API key.")]
        [InlineData("api/GetPassengerAddress", "null", 400, "Invalid or empty PassengerAddress")]
        [InlineData("api/SavePassengerAddress", "{'RefPassenger':1,'RefSuburb':0}", 400, "RefSuburb must be a positive number")]
        public void MistakesGetTheResponseTheCodeGives(string path, string body, int status, string text)
        {
            var a = Api.NewAccount();
            // The placeholders are filled from a fresh account, and single quotes are turned into
            // double quotes, so the InlineData strings stay readable yet post valid JSON. The
            // account's own login makes the already-taken cases.
            var (code, result) = Api.Post(path, body.Replace("{key}", a.ApiKey).Replace("{client}", a.ClientId.ToString()).Replace("{acc}", a.AccountNo).Replace("{login}", a.Login).Replace('\'', '"'), a.Token);
            // Expected codes include 203 for a wrong password. The text only has to appear
            // somewhere in the serialized answer.
            Assert.Equal(status, (int)code);
            Assert.Contains(text, result.ToString());
        }

        [Fact]
        public void ResultsForAnUnknownIdOrBadLogin()
        {
            var a = Api.NewAccount();
            // Without a token, UserProfile answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/UserProfile", new { UserId = "1" }, null).Status);
            // Unknown ids and a wrong app password are not errors here: each call answers 200 with
            // a null result or a null field.
            Assert.Equal(JTokenType.Null, Ok("api/CancelAccount", new { UserId = 999999999, BookingApiKey = a.ApiKey }, a.Token)["Result"].Type);
            Assert.Equal(JTokenType.Null, Ok("api/RegisterApp", new { UserName = a.Login, Password = "wrong", AppName = "x", BookingApiKey = a.ApiKey }, a.Token)["AppId"].Type);
            Assert.Equal(JTokenType.Null, Ok("api/UserProfile", new { UserId = "999999999" }, a.Token).Type);
            Assert.Equal(JTokenType.Null, Ok("api/ClientAccountDetails", new { ClientId = 999999999, BookingApiKey = a.ApiKey }, a.Token).Type);
        }
    }
}
