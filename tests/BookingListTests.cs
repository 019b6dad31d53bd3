/*
 * Checks the booking list endpoints against bookings that each test stores for a new account.
 * Bookings creates the account and saves one full booking per given day, returning the ids in the
 * order of the days, and the tests compare those ids with what Ids reads back from a list
 * endpoint. Ids also checks that every listed booking carries its client, both points and both
 * requests, so each list test also checks the shape of its rows. Some tests change rows directly
 * with Api.Sql before querying, to give a filter something to match. The Mistakes table sends bad
 * requests through BookingTests.PostMistake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    public class BookingListTests
    {
        /// <summary>
        /// A fixed day, so the date-range tests give the same results whatever today is; only the
        /// future/past test uses DateTime.Today, because its filters are judged against the current
        /// date.
        /// </summary>
        static readonly DateTime Day = new DateTime(2027, 7, 1);

        /// <summary>Bookings of a new account on the given days, each as BookingTests.BookingBody makes it.</summary>
        static (Account, long[]) Bookings(params DateTime[] days)
        {
            var a = Api.NewAccount();
            // Each day gets its own BookingBody, so each booking has its own new suburbs, requests
            // and voucher; the tests index the returned ids by position, which matches the order
            // of the days.
            return (a, days.Select(d => BookingTests.Save(a, BookingTests.BookingBody(a, d))).ToArray());
        }

        static long[] Ids(string path, Account a, object query)
        {
            // The query becomes a JObject so the account's key can be added only where the query
            // has none; a query that brings its own BookingApiKey, as the port test does with
            // "unused", keeps it.
            var body = JObject.FromObject(query);
            if (body["BookingApiKey"] == null) body["BookingApiKey"] = a.ApiKey;
            var (status, list) = Api.Post(path, body, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            // Every list carries each booking's client, points, passengers and requests.
            foreach (var b in list)
            {
                // RefClient must match the nested client object, so a list that leaves out or
                // mismatches the joined client fails here even when the ids are right.
                Assert.Equal((long)b["RefClient"], (long)b["Client"]["Id"]);
                // Every booking made by BookingBody has two points and two requests, so any other
                // count means the list lost or duplicated child rows.
                Assert.Equal(2, b["BookingPointList"].Count());
                Assert.Equal(2, b["BookingRequestList"].Count());
            }
            // The ids keep the list's order, so the Assert.Equal calls in the tests also check the
            // sort order.
            return list.Select(b => (long)b["Id"]).ToArray();
        }

        [Fact]
        public void ByDateListsTheContactsAndTheClientsBookingsInTheRange()
        {
            // Bookings on Day, Day+2 and Day+9 put one booking on a window's edge and one outside
            // it, so the tests below can check whether the range ends are included.
            var (a, ids) = Bookings(Day, Day.AddDays(2), Day.AddDays(9));
            // ToDate Day+2 still includes the booking on Day+2, so the expected range is inclusive
            // at both ends and gives ids[0] and ids[1].
            Assert.Equal(ids.Take(2), Ids("api/BookingByDate", a, new { FromDate = Day, ToDate = Day.AddDays(2), UserId = a.ContactId }));
            // The same dates with an unknown contact id give no bookings, so the list is expected
            // to be filtered by UserId.
            Assert.Empty(Ids("api/BookingByDate", a, new { FromDate = Day, ToDate = Day.AddDays(2), UserId = a.ContactId + 1000000 }));
            // Day+1 to Day+9 leaves out ids[0] on Day and keeps ids[1] and ids[2].
            Assert.Equal(ids.Skip(1), Ids("api/ClientBookingByDate", a, new { FromDate = Day.AddDays(1), ToDate = Day.AddDays(9), ClientId = a.ClientId }));
            var number = (string)Api.Sql("SELECT bookingnumber FROM booking WHERE id = @p0", ids[2]);
            // With a booking number and no dates, only that one booking is expected back.
            Assert.Equal(new[] { ids[2] }, Ids("api/ClientBookingByDate", a, new { BookingNumber = number, ClientId = a.ClientId }));
            // Date Day+2 matches only ids[1]; Single also fails if the list holds more than one
            // booking.
            Assert.Equal(ids[1], Ids("api/GetBookingsByClientId", a, new { ClientId = a.ClientId, Date = Day.AddDays(2) }).Single());
        }

        [Fact]
        public void FuturePastAndOtherBookingsArePaged()
        {
            var today = DateTime.Today;
            // Two bookings after today and one 30 days before it.
            var (a, ids) = Bookings(today.AddDays(3), today.AddDays(5), today.AddDays(-30));
            // Gives one passenger of ids[1] the surname ZED and phone 0411, so the surname and
            // phone searches below have exactly one booking to find.
            Api.Sql("UPDATE passenger SET lastname = 'ZED', phoneno = '0411' WHERE id = (SELECT max(refpassenger) FROM bookingpassenger WHERE refbooking = @p0)", ids[1]);
            object Page(string when, int size, int page) => new { BookingDates = when, UserId = a.ContactId, NoOfBookings = size, Page = page };
            // With one booking per page, page 2 is expected to hold the second future booking
            // (today+5), so pages are counted from 1.
            Assert.Equal(new[] { ids[1] }, Ids("api/FuturePastBooking", a, Page("Future", 1, 2)));
            // Page 0 with room for five is expected to return both future bookings in date order
            // and not the past one.
            Assert.Equal(new[] { ids[0], ids[1] }, Ids("api/FuturePastBooking", a, Page("Future", 5, 0)));
            // "Past", page 1, gives only the booking from 30 days ago.
            Assert.Equal(new[] { ids[2] }, Ids("api/FuturePastBooking", a, Page("Past", 5, 1)));
            // Searching "zed" finds the stored "ZED", so the surname match is expected to ignore
            // case.
            Assert.Equal(new[] { ids[1] }, Ids("api/OtherBookings", a, new { BookingDates = "All", UserId = a.ContactId, NoOfBookings = 5, Surname = "zed" }));
            Assert.Equal(new[] { ids[1] }, Ids("api/OtherBookings", a, new { BookingDates = "Future", UserId = a.ContactId, NoOfBookings = 5, PhoneNumber = "0411" }));
            // Ann's email is on every booking; the upper-case search still matches, "Future" drops
            // ids[2], and the expected order is the later booking first.
            Assert.Equal(new[] { ids[1], ids[0] }, Ids("api/OtherBookings", a, new { BookingDates = "Future", UserId = a.ContactId, NoOfBookings = 5, Email = "ANN@example.com" }));
        }

        [Fact]
        public void ByClientStatusAndByIdsKeepToTheKeysClient()
        {
            var (a, ids) = Bookings(Day, Day.AddDays(1), Day.AddDays(2));
            var (other, otherIds) = Bookings(Day);
            // Cancelling ids[1] gives it status 12, the status BookingTests expects after a
            // cancel, while the other two keep status 1.
            Assert.Equal(HttpStatusCode.OK, Api.Post("api/CancelBooking", new { BookingId = ids[1], BookingApiKey = a.ApiKey }, a.Token).Status);
            Assert.Equal(new[] { ids[1] }, Ids("api/BookingsByClient", a, new { ClientId = a.ClientId, BookingStatusIds = new[] { 12 } }));
            // Statuses 1 and 5 together match the two bookings that were not cancelled.
            Assert.Equal(new[] { ids[0], ids[2] }, Ids("api/BookingsByClient", a, new { ClientId = a.ClientId, BookingStatusIds = new[] { 1, 5 } }));
            // Asking for the other account's client with this account's key gives an empty list.
            Assert.Empty(Ids("api/BookingsByClient", a, new { ClientId = other.ClientId, BookingStatusIds = new[] { 1 } }));
            // otherIds[0] belongs to another client and is left out, so only bookings of the key's
            // client come back.
            Assert.Equal(new[] { ids[0], ids[2] }, Ids("api/BookingsByBookingIds", a, new { BookingIds = new[] { ids[0], ids[2], otherIds[0] } }));
        }

        [Fact]
        public void ByPortAirlineAndVehicleFindTheirBookings()
        {
            // Two bookings on Day and one on Day+4, which is outside the port window ending on
            // Day+3.
            var (a, ids) = Bookings(Day, Day, Day.AddDays(4));
            // The key here is "unused", yet the list is expected to answer with both bookings on
            // Day.
            Assert.Equal(ids.Take(2), Ids("api/BookingsByPort", a, new { PortId = a.PortId, FromDate = Day, ToDate = Day.AddDays(3), BookingApiKey = "unused" }));
            // Sets flight VA9 on the drop point (type 2) of ids[1] only; its pickup keeps QF1 from
            // BookingBody.
            Api.Sql("UPDATE bookingpoint SET flightno = 'VA9' WHERE refbooking = @p0 AND refbookingpointtype = 2", ids[1]);
            // Gives the crew code CREW1 to every passenger of ids[0].
            Api.Sql("UPDATE passenger SET code = 'CREW1' WHERE id IN (SELECT refpassenger FROM bookingpassenger WHERE refbooking = @p0)", ids[0]);
            object Airline(string flight, string type = null, string surname = null, string crew = null) =>
                new { Date = Day, FlightNumber = flight, AddressType = type, Surname = surname, CrewId = crew };
            // "va9" finds the stored VA9, so the flight match is expected to ignore case, and
            // "Drop" selects the point that carries it.
            Assert.Equal(new[] { ids[1] }, Ids("api/AirlineBookings", a, Airline("va9", "Drop")));
            // The same flight with "Pickup" finds nothing, because VA9 is only on a drop point.
            Assert.Empty(Ids("api/AirlineBookings", a, Airline("VA9", "Pickup")));
            // With no flight and surname "ray", both bookings on Day match through Bob Ray;
            // ids[2], also with Bob Ray, is on Day+4 and falls outside Date.
            Assert.Equal(ids.Take(2), Ids("api/AirlineBookings", a, Airline(null, surname: "ray")));
            // Both bookings on Day have QF1 on their pickup, so only the crew code narrows the
            // result to ids[0].
            Assert.Equal(new[] { ids[0] }, Ids("api/AirlineBookings", a, Airline("QF1", crew: "CREW1")));

            var code = Api.Unique("V");
            var vehicle = Api.Id("INSERT INTO vehicle (code, refport) VALUES (@p0, @p1) RETURNING id", code, a.PortId);
            // The new vehicle, in the account's port, goes to ids[0] and ids[2] with status 5;
            // ids[1] has no vehicle.
            Api.Sql("UPDATE booking SET refvehicle = @p0, refbookingstatus = 5 WHERE id = ANY(@p1)", vehicle, new[] { ids[0], ids[2] });
            // The two bookings are on different days and both come back, so this list is expected
            // to filter by port and vehicle code, not by date.
            Assert.Equal(new[] { ids[0], ids[2] }, Ids("api/GetDispatchedBookingByVehicle", a, new { PortId = a.PortId, VehicleCode = code }));
        }

        [Fact]
        public void ProxyNumberLeadsToItsBookingWhileActive()
        {
            var (a, ids) = Bookings(Day);
            // A unique number keeps this test clear of proxy numbers stored by other tests.
            var number = Api.Unique("+61");
            var proxy = new { BookingId = ids[0], ProxyNumber = number, SessionId = "S-1", IsProxyNumberActive = true };
            // The update answers with the plain string "Success".
            Assert.Equal("Success", (string)Api.Post("api/UpdateProxyNumber", proxy, a.Token).Body);
            var read = Api.Get($"api/GetProxyNumber?BookingId={ids[0]}", a.Token).Body;
            Assert.Equal(number, (string)read["ProxyNumber"]);
            Assert.True((bool)read["IsProxyNumberActive"]);
            // Other proxy numbers may be active too, so the entry is picked by its number; Single
            // fails if it appears twice.
            var active = Api.Get("api/GetActiveProxyNumbers", a.Token).Body.Single(p => (string)p["ProxyNumber"] == number);
            Assert.Equal(ids[0], (long)active["BookingId"]);
            // Status 1 is the status of a booking that was just saved.
            Assert.Equal(1, (long)active["BookingStatus"]);
            var byNumber = new { ProxyNumber = number, BookingApiKey = a.ApiKey };
            Assert.Equal(ids[0], (long)Api.Post("api/GetBookingByProxyNumber", byNumber, a.Token).Body["Id"]);

            // Turning the number off needs no SessionId; the answer is not checked, only the
            // effect on the reads below.
            Api.Post("api/UpdateProxyNumber", new { BookingId = ids[0], ProxyNumber = number, IsProxyNumberActive = false }, a.Token);
            // An inactive number finds no booking, and the answer is JSON null, not an error
            // status.
            Assert.Equal(JTokenType.Null, Api.Post("api/GetBookingByProxyNumber", byNumber, a.Token).Body.Type);
            Assert.DoesNotContain(Api.Get("api/GetActiveProxyNumbers", a.Token).Body, p => (string)p["ProxyNumber"] == number);
        }

        [Fact]
        public void TripFeedbackIsStoredAndReadWithAToken()
        {
            var (a, ids) = Bookings(Day);
            // Without a token the read is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Get($"api/TripFeedback?BookingId={ids[0]}", null).Status);
            // Before any feedback is stored, the read answers JSON null.
            Assert.Equal(JTokenType.Null, Api.Get($"api/TripFeedback?BookingId={ids[0]}", a.Token).Body.Type);
            // Two saves for the same booking; the read below expects only the second, "Rated 5"
            // with rating 5, so a later save replaces the earlier one.
            foreach (var rating in new[] { 3, 5 })
                Assert.Equal("Success", (string)Api.Post("api/UpdateTripFeedback", new { BookingId = ids[0], Feedback = "Rated " + rating, Rating = rating }, a.Token).Body);
            var feedback = Api.Get($"api/TripFeedback?BookingId={ids[0]}", a.Token).Body;
            Assert.Equal("Rated 5", (string)feedback["Feedback"]);
            Assert.Equal(5, (long)feedback["Rating"]);
        }

        /// <summary>
        /// Each row gives the path, the body text, the expected status and text expected inside the
        /// answer; "null" sends a null body, and the 500 rows carry the error text each controller
        /// wraps a failure in, with field names that differ from endpoint to endpoint.
        /// </summary>
        public static IEnumerable<object[]> Mistakes() => new[]
        {
            // A null body.
            new object[] { "api/BookingByDate", "null", 400, "Invalid or empty BookingInformation" },
            new object[] { "api/BookingsByPort", "null", 400, "Invalid or empty bookingsByPortInput" },
            new object[] { "api/GetDispatchedBookingByVehicle", "null", 400, "Invalid or empty bookingsByVehicleCodeInput" },
            new object[] { "api/GetBookingByProxyNumber", "null", 400, "Invalid or empty proxy number." },
            new object[] { "api/UpdateProxyNumber", "null", 400, "Invalid or empty UpdateProxyNumber" },
            new object[] { "api/UpdateTripFeedback", "null", 400, "Invalid or empty UpdateTripFeedback" },
            // An empty field or key.
            new object[] { "api/FuturePastBooking", "{'BookingDates':'','NoOfBookings':1,'BookingApiKey':'{key}'}", 400, "Invalid or empty BookingDates" },
            new object[] { "api/OtherBookings", "{'BookingDates':'Future','NoOfBookings':0,'BookingApiKey':'{key}'}", 400, "Invalid No. of bookings" },
            new object[] { "api/BookingsByBookingIds", "{'BookingApiKey':'{key}'}", 400, "Invalid or empty booking ids." },
            new object[] { "api/BookingsByClient", "{'ClientId':1,'BookingApiKey':'{key}'}", 400, "Invalid or empty booking status ids." },
            new object[] { "api/GetDispatchedBookingByVehicle", "{'PortId':1,'BookingApiKey':'{key}'}", 400, "Invalid or empty VehicleCode" },
            new object[] { "api/ClientBookingByDate", "{'ClientId':1}", 400, "Invalid or empty api key" },
            new object[] { "api/GetBookingByProxyNumber", "{'ProxyNumber':'1'}", 400, "Invalid or empty api key." },
            new object[] { "api/UpdateProxyNumber", "{'ProxyNumber':'1'}", 400, "Invalid or empty UpdateProxyNumber" },
            // An id below 1 or unknown.
            new object[] { "api/BookingsByClient", "{'ClientId':0,'BookingStatusIds':[1],'BookingApiKey':'{key}'}", 400, "Invalid or empty client id." },
            new object[] { "api/GetBookingsByClientId", "{'ClientId':0,'BookingApiKey':'{key}'}", 400, "Invalid or empty client id." },
            new object[] { "api/GetDispatchedBookingByVehicle", "{'PortId':0,'VehicleCode':'V','BookingApiKey':'{key}'}", 400, "Invalid or empty PortId" },
            new object[] { "api/UpdateProxyNumber", "{'BookingId':-1,'ProxyNumber':'1'}", 500, "{\"Error\":\"Could not update Proxy Number\",\"Message\":\"BookingId does not exist.\"}" },
            new object[] { "api/UpdateTripFeedback", "{'BookingId':-1,'Rating':2}", 500, "Could not update feedback" },
            // A wrong key reaches each list's "Invalid API key." answer.
            new object[] { "api/BookingByDate", "{'FromDate':'2027-01-01','ToDate':'2027-01-02','BookingApiKey':'wrong'}", 500, "{\"result\":\"Could not get booking by date.\",\"error\":\"Invalid API Key.\"}" },
            new object[] { "api/ClientBookingByDate", "{'ClientId':1,'BookingNumber':'X','BookingApiKey':'wrong'}", 500, "{\"Error\":\"Could not get booking by date.\",\"ExceptionError\":\"Invalid API Key.\"}" },
            new object[] { "api/FuturePastBooking", "{'BookingDates':'Future','NoOfBookings':1,'BookingApiKey':'wrong'}", 500, "{\"result\":\"Could not get future past booking.\",\"error\":\"Invalid API Key.\"}" },
            new object[] { "api/OtherBookings", "{'BookingDates':'Future','NoOfBookings':1,'BookingApiKey':'wrong'}", 500, "{\"Message\":\"Could not get other bookings.\",\"ExceptionMessage\":\"Invalid API Key.\"}" },
            new object[] { "api/BookingsByClient", "{'ClientId':1,'BookingStatusIds':[1],'BookingApiKey':'wrong'}", 500, "{\"Error\":\"Could not get booking by client.\",\"ExceptionError\":\"Invalid API Key.\"}" },
            new object[] { "api/BookingsByBookingIds", "{'BookingIds':[1],'BookingApiKey':'wrong'}", 500, "{\"Error\":\"Could not get bookings by bookingIds.\",\"ExceptionError\":\"Invalid API Key.\"}" },
            new object[] { "api/GetBookingsByClientId", "{'ClientId':1,'Date':'2027-01-01','BookingApiKey':'wrong'}", 500, "{\"error_message\":\"Could not get bookings by client id.\",\"inner_exception\":\"Invalid API Key.\"}" },
            new object[] { "api/AirlineBookings", "{'Date':'2027-01-01','BookingApiKey':'wrong'}", 500, "{\"error\":\"Could not get Airline Bookings.\",\"Details\":\"Invalid API Key.\"}" },
            new object[] { "api/GetDispatchedBookingByVehicle", "{'PortId':1,'VehicleCode':'V','BookingApiKey':'wrong'}", 500, "{\"message\":\"Could not get bookings by vehicle code.\",\"detail\":\"Invalid API Key.\"}" },
            new object[] { "api/GetBookingByProxyNumber", "{'ProxyNumber':'1','BookingApiKey':'wrong'}", 500, "Could not get booking by proxy number." },
        };

        // {key} is the account's own API key.
        [Theory]
        [MemberData(nameof(Mistakes))]
        public void MistakesGetTheControllersAnswers(string path, string body, int status, string expected) =>
            BookingTests.PostMistake(path, body, status, expected);
    }
}
