/*
 * Checks storing, reading and changing single bookings through the API, and also makes the
 * bookings that BookingListTests uses. BookingBody inserts the rows a booking refers to (suburbs,
 * requests, voucher) and returns the request body, Save posts it and returns the new id, and Read
 * fetches a booking back with the account's key. Each test starts from a new account, so bookings
 * from different tests don't mix. PostMistake sends a malformed body for a new account and checks
 * the status and a part of the answer; both test classes use it.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    public class BookingTests
    {
        /// <summary>A booking of the account's own client with two points, two passengers, two requests and a voucher.</summary>
        public static JObject BookingBody(Account a, DateTime date)
        {
            // Each call makes a pickup and a drop suburb with unique names in the account's port,
            // so every booking has its own suburbs.
            var pickup = Api.Id("INSERT INTO suburb (description, postcode, refport) VALUES (@p0, '2020', @p1) RETURNING id", Api.Unique("Pick"), a.PortId);
            var drop = Api.Id("INSERT INTO suburb (description, postcode, refport) VALUES (@p0, '2026', @p1) RETURNING id", Api.Unique("Drop"), a.PortId);
            // Each call inserts new request rows, so request ids differ between bookings while the
            // descriptions repeat.
            var r1 = Api.Id("INSERT INTO request (code, description) VALUES ('CS', 'Child seat') RETURNING id");
            var r2 = Api.Id("INSERT INTO request (code, description) VALUES ('WC', 'Wheelchair') RETURNING id");
            // The voucher's value of 15 is what SavedBookingReadsBackWithItsChildren reads back as
            // Discount.VoucherValue.
            var voucher = Api.Id("INSERT INTO voucher (code, vouchervalue, expirydate) VALUES (@p0, 15, '2030-01-01') RETURNING id", Api.Unique("V"));
            // delimitedRequestId lists request ids between tildes, e.g. "~41~42~" for ids 41 and
            // 42. Point type 1 is the pickup, with flight QF1 and an ETA equal to the booking
            // date, and type 2 is the drop. The point ids are negative here; the update test puts
            // in the ids it read back instead.
            return JObject.FromObject(new
            {
                BookingApiKey = a.ApiKey, RefClient = a.ClientId, RefPort = a.PortId, UserId = a.ContactId, NoOfPax = 2,
                BookingDate = date, QuoteToClient = 120.5m, ClientReferenceNo = "REF-1", delimitedRequestId = $"~{r1}~{r2}~",
                Discount = new { Id = voucher },
                BookingPointList = new object[]
                {
                    new { Id = -1, RefBookingPointType = 1, RefSuburb = pickup, AddressLine = "1 Airport Dr", FlightNo = "QF1", ETA = date, IsActive = true },
                    new { Id = -2, RefBookingPointType = 2, RefSuburb = drop, AddressLine = "2 Beach Rd", IsActive = true }
                },
                BookingPassengerList = new object[]
                {
                    new { FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", RefClient = a.ClientId },
                    new { FirstName = "Bob", LastName = "Ray", PhoneNo = "0400", RefClient = a.ClientId }
                }
            });
        }

        public static long Save(Account a, JObject body)
        {
            // The answer body of api/Booking is the booking id, so it is cast straight to long
            // once the status is OK.
            var (status, id) = Api.Post("api/Booking", body, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            return (long)id;
        }

        static JToken Read(Account a, object query)
        {
            var body = JObject.FromObject(query);
            // The key is always overwritten, unlike BookingListTests.Ids, so a query can't carry a
            // key of its own.
            body["BookingApiKey"] = a.ApiKey;
            var (status, booking) = Api.Post("api/ReadBooking", body, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            return booking;
        }

        [Fact]
        public void SavedBookingReadsBackWithItsChildren()
        {
            var a = Api.NewAccount();
            // The 10:00 time is given so the test can show that BookingDate comes back as the date
            // only.
            var id = Save(a, BookingBody(a, new DateTime(2027, 3, 4, 10, 0, 0)));
            var number = (string)Api.Sql("SELECT bookingnumber FROM booking WHERE id = @p0", id);
            // The booking number is given by the server, so it is read from the booking table and
            // then used as the lookup key.
            var b = Read(a, new { BookingNumber = number });
            Assert.Equal(id, (long)b["Id"]);
            Assert.Equal(a.ClientId, (long)b["Client"]["Id"]);
            Assert.Equal(a.AccountNo, (string)b["AccountNo"]);
            // A booking that was just saved has status 1.
            Assert.Equal(1, (int)b["RefBookingStatus"]);
            Assert.Equal(120.5m, (decimal)b["QuoteToClient"]);
            Assert.Equal("REF-1", (string)b["ClientReferenceNo"]);
            Assert.Equal(new DateTime(2027, 3, 4), (DateTime)b["BookingDate"]);
            Assert.Equal(15m, (decimal)b["Discount"]["VoucherValue"]);
            Assert.Equal(new[] { 1L, 2L }, b["BookingPointList"].Select(p => (long)p["RefBookingPointType"]));
            Assert.Equal("QF1", (string)b["BookingPointList"][0]["FlightNo"]);
            // The names were sent as Ann Lee and Bob Ray but are expected back in upper case.
            Assert.Equal(new[] { "ANN LEE", "BOB RAY" }, b["BookingPassengerList"].Select(p => p["FirstName"] + " " + p["LastName"]));
            // Requests come back in the order of delimitedRequestId.
            Assert.Equal(new[] { "Child seat", "Wheelchair" }, b["BookingRequestList"].Select(r => (string)r["RequestDescription"]));

            // Saving again with the ids read back updates the same rows.
            var again = BookingBody(a, new DateTime(2027, 3, 5));
            // Setting Id makes the second save update the same booking, which the next Save check
            // confirms by returning the same id.
            again["Id"] = id;
            // Only the second request is kept, so the update must remove the first one.
            again["delimitedRequestId"] = "~" + b["BookingRequestList"][1]["RefRequest"] + "~";
            for (var i = 0; i < 2; i++) again["BookingPointList"][i]["Id"] = b["BookingPointList"][i]["Id"];
            Assert.Equal(id, Save(a, again));
            var c = Read(a, new { Id = id });
            // The same point ids after the update show the points were changed in place, not added
            // again.
            Assert.Equal(b["BookingPointList"].Select(p => (long)p["Id"]), c["BookingPointList"].Select(p => (long)p["Id"]));
            Assert.Equal("Wheelchair", (string)c["BookingRequestList"].Single()["RequestDescription"]);
            Assert.Equal(new DateTime(2027, 3, 5), (DateTime)c["BookingDate"]);
        }

        [Fact]
        public void ExcessBookingIsAQuoteOnTheMasterAndIsUpdatedWhenAskedAgain()
        {
            var a = Api.NewAccount();
            var body = BookingBody(a, new DateTime(2027, 4, 1));
            // The master's own body is reused below with its id, number and account number added,
            // plus the excess amount.
            var master = Save(a, body);
            var number = (string)Api.Sql("SELECT bookingnumber FROM booking WHERE id = @p0", master);
            body["Id"] = master;
            body["BookingNumber"] = number;
            body["ExcessAmount"] = 35;
            body["AccountNo"] = a.AccountNo;
            var (status, excessId) = Api.Post("api/ExcessBooking", body, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            var e = Read(a, new { Id = (long)excessId });
            // The excess booking's number is the master's number with "-E" added, and its
            // GroupNumber below is the master's number.
            Assert.Equal(number + "-E", (string)e["BookingNumber"]);
            // Type 3, status 10 and a quote equal to ExcessAmount mark it as a quote kept apart
            // from the master.
            Assert.Equal(3, (int)e["RefBookingType"]);
            Assert.Equal(10, (int)e["RefBookingStatus"]);
            Assert.Equal(35m, (decimal)e["QuoteToClient"]);
            Assert.True((bool)e["IsQuote"]);
            Assert.Equal(number, (string)e["GroupNumber"]);
            // The passengers are copied from the master, but the requests are not.
            Assert.Equal(new[] { "ANN", "BOB" }, e["BookingPassengerList"].Select(p => (string)p["FirstName"]));
            Assert.Empty(e["BookingRequestList"]);

            body["ExcessAmount"] = 50;
            // A second call for the same master does not make a new booking; its answer reports
            // that one exists, and the existing quote is changed to 50.
            var (_, again) = Api.Post("api/ExcessBooking", body, a.Token);
            Assert.StartsWith("Excess booking already exist.", (string)again["Message"]);
            Assert.Equal(50m, (decimal)Read(a, new { Id = (long)excessId })["QuoteToClient"]);
        }

        [Fact]
        public void SundriesEmailFlagsAndPickupTimeAreStoredOnTheBooking()
        {
            var a = Api.NewAccount();
            var id = Save(a, BookingBody(a, new DateTime(2027, 5, 1, 9, 0, 0)));
            var number = (string)Api.Sql("SELECT bookingnumber FROM booking WHERE id = @p0", id);
            // The second sundry has no RefBookingSundry and sets the company flag; the first
            // leaves the flag out.
            var sundries = new { BookingId = id, BookingSundryList = new object[] {
                new { RefBookingSundry = 7, Description = "Parking", Amount = 12.5m }, new { Description = "Toll", Amount = 4.2m, IsProvidedByCompanyFlag = true } } };
            Assert.Equal("Saved Successfully!!", (string)Api.Post("api/SaveBookingSundry", sundries, a.Token).Body);
            var email = new { BookingId = id, EmailToClient = true, EmailToOther = true, EmailExtra = "x@example.com", BookingApiKey = a.ApiKey };
            // The email update answers with the booking id.
            Assert.Equal(id, (long)Api.Post("api/BookingEmail", email, a.Token).Body);
            var other = Api.NewAccount();
            // Another account's key gets OK with a null body, and the flags stay as they were, as
            // the SQL check below shows with emailtoclient still true.
            var (status, none) = Api.Post("api/BookingEmail", new { BookingId = id, EmailToClient = false, BookingApiKey = other.ApiKey }, other.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(JTokenType.Null, none.Type);
            var pickup = new { BookingNumber = number, PickupTime = new DateTime(2027, 5, 2, 8, 15, 0), BookingApiKey = a.ApiKey };
            // The pickup time is set by booking number, not by id.
            Assert.Equal("Success", (string)Api.Post("api/UpdateBookingPickupTime", pickup, a.Token).Body);

            var b = Read(a, new { Id = id });
            // Sundries are read back in the saved order; the first one, sent without a flag, reads
            // False.
            Assert.Equal(new[] { "Parking:12.5:False", "Toll:4.2:True" },
                b["BookingSundryList"].Select(s => $"{s["Description"]}:{(decimal)s["Amount"]}:{s["IsProvidedByCompanyFlag"]}"));
            Assert.Equal("x@example.com", (string)b["EmailExtra"]);
            // emailtopassenger was never sent and is expected to be false.
            Assert.Equal(true, Api.Sql("SELECT emailtoclient AND emailtoother AND NOT emailtopassenger FROM booking WHERE id = @p0", id));
            // The new pickup time is stored as the first point's ETA and also moves BookingDate to
            // that day.
            Assert.Equal(new DateTime(2027, 5, 2, 8, 15, 0), (DateTime)b["BookingPointList"][0]["ETA"]);
            Assert.Equal(new DateTime(2027, 5, 2), (DateTime)b["BookingDate"]);
        }

        [Fact]
        public void CancelGivesACancelNumberAndReinstateBringsTheBookingBackOnce()
        {
            var a = Api.NewAccount();
            var id = Save(a, BookingBody(a, new DateTime(2027, 6, 1)));
            // The cancel answer is the cancel number, which must match the cancelnumber column.
            var (status, cancelNumber) = Api.Post("api/CancelBooking", new { BookingId = id, CancelReason = "Plans changed", BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(Api.Sql("SELECT cancelnumber FROM booking WHERE id = @p0", id), (string)cancelNumber);
            Assert.Equal(12, (int)Read(a, new { Id = id })["RefBookingStatus"]);

            var reinstate = new { BookingId = id, BookingApiKey = a.ApiKey };
            // The first reinstate succeeds and puts the status back from 12 to 1.
            var (_, first) = Api.Post("api/ReinstateBooking", reinstate, a.Token);
            Assert.True((bool)first["IsSuccess"]);
            Assert.Equal(1, (int)Read(a, new { Id = id })["RefBookingStatus"]);
            // A second reinstate still answers OK, but with IsSuccess false and a message
            // containing "already".
            var (second, again) = Api.Post("api/ReinstateBooking", reinstate, a.Token);
            Assert.Equal(HttpStatusCode.OK, second);
            Assert.False((bool)again["IsSuccess"]);
            Assert.Contains("already", (string)again["Message"]);
        }

        [Fact]
        public void AnXmlBookingWithANilClientIsStillRead()
        {
            var a = Api.NewAccount();
            // The booking is sent as XML in the data-contract form, with Client marked nil and
            // nothing else but the key.
            var xml = "<BookingModel xmlns=\"http://schemas.datacontract.org/2004/07/JalneNia.CustomerBookingAPI.Models\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + $"<BookingApiKey>{a.ApiKey}</BookingApiKey><Client i:nil=\"true\"/></BookingModel>";
            var (status, answer) = Api.Send(System.Net.Http.HttpMethod.Post, "api/Booking", xml, a.Token, "application/xml");
            // The 400 comes from the point-list check, so a nil Client is expected to get through
            // reading the body and reach validation.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid Parameter Value: Invalid or empty Booking Point List", (string)answer["message"]);
        }

        // {key} is the account's own API key.
        [Theory]
        [InlineData("api/Booking", "null", 400, "Invalid or empty saveBookingModel")]
        [InlineData("api/ReadBooking", "null", 400, "Invalid or empty BookingInformation")]
        [InlineData("api/CancelBooking", "null", 400, "Invalid or empty cancelBookingModel")]
        [InlineData("api/SaveBookingSundry", "null", 400, "Invalid or empty bookingSundry.")]
        [InlineData("api/Booking", "{'BookingApiKey':'','BookingPointList':[]}", 400, "Invalid or empty api key")]
        [InlineData("api/ReinstateBooking", "{'BookingId':1}", 400, "Invalid or empty api key")]
        [InlineData("api/Booking", "{'BookingApiKey':'{key}','BookingPointList':[{'RefBookingPointType':1}]}", 400, "Invalid or empty Booking Point List")]
        [InlineData("api/ReadBooking", "{'BookingApiKey':'{key}'}", 400, "Invalid or empty BookingInformation")]
        [InlineData("api/CancelBooking", "{'BookingApiKey':'{key}'}", 400, "Empty BookingId")]
        [InlineData("api/SaveBookingSundry", "{'BookingId':0,'BookingSundryList':[]}", 400, "Invalid or empty BookingId.")]
        [InlineData("api/SaveBookingSundry", "{'BookingId':1,'BookingSundryList':null}", 400, "Invalid or empty BookingSundryList.")]
        [InlineData("api/BookingEmail", "{'BookingId':1,'EmailToOther':true,'BookingApiKey':'{key}'}", 400, "Invalid or empty email address.")]
        [InlineData("api/BookingEmail", "{'BookingId':1,'EmailExtra':'not-an-address','BookingApiKey':'{key}'}", 400, "Invalid or empty email address.")]
        [InlineData("api/UpdateBookingPickupTime", "{'BookingId':0,'BookingApiKey':'{key}'}", 400, "Invalid booking id or booking number.")]
        [InlineData("api/ExcessBooking", "{'ExcessAmount':5,'BookingApiKey':'{key}','BookingPointList':null}", 400, "Invalid or empty Booking Point List")]
        [InlineData("api/ExcessBooking", "{'Id':1,'ExcessAmount':0,'BookingApiKey':'{key}','BookingPointList':[{'RefBookingPointType':1},{'RefBookingPointType':2}]}", 400, "Excess amount is not valid.")]
        [InlineData("api/ReadBooking", "{'Id':1,'BookingApiKey':'wrong-key'}", 500, "{\"message\":\"Could not get booking.\",\"detail\":\"Invalid API Key.\"}")]
        [InlineData("api/ReinstateBooking", "{'BookingId':1,'BookingApiKey':'wrong-key'}", 500, "Invalid API key.")]
        [InlineData("api/CancelBooking", "{'BookingId':-5,'BookingApiKey':'{key}'}", 500, "Could not Cancel Booking")]
        [InlineData("api/UpdateBookingPickupTime", "{'BookingNumber':'none','BookingApiKey':'{key}'}", 500, "Update Fail: Could not update booking pickup time.")]
        public void MistakesGetTheControllersAnswers(string path, string body, int status, string expected) => PostMistake(path, body, status, expected);

        // Posts body ({key} being a new account's API key) and checks the status and a part of the answer.
        public static void PostMistake(string path, string body, int status, string expected)
        {
            // Each case gets a new account so "{key}" is replaced by a real key.
            var a = Api.NewAccount();
            // "null" is sent as the JSON literal; any other body is parsed by JObject.Parse, which
            // accepts the single quotes, and written back as standard JSON with the key filled in.
            var json = body == "null" ? body : JObject.Parse(body.Replace("{key}", a.ApiKey)).ToString();
            var (code, answer) = Api.Post(path, json, a.Token);
            Assert.Equal((HttpStatusCode)status, code);
            // The answer is written in compact form so expected object text such as
            // {"message":...} matches without whitespace.
            Assert.Contains(expected, answer.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
