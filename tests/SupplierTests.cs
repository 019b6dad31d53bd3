/*
 * Integration tests that drive the booking API's supplier, dispatch, vehicle and push message
 * endpoints over HTTP and check the results against the database. Each test makes its own account
 * with Api.NewAccount and seeds rows through the private helpers, which insert with raw SQL and
 * return the new ids. It then calls an endpoint with the account's token and asserts on the
 * status, the JSON answer or rows read back with Api.Sql. Rows tie to the account through its
 * client, port and contact ids, so lists filtered by port or contact see only that test's rows.
 * The theory tests near the end check the exact texts of refused input.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    /// <summary>Suppliers, dispatch and vehicles, and push messages.</summary>
    public class SupplierTests
    {
        /// <summary>
        /// Inserts a supplier at the account's port and hands back its code through out, because
        /// BookingsBySupplier looks suppliers up by code while bookings refer to them by id.
        /// </summary>
        static long Supplier(Account a, out string code)
        {
            code = Api.Unique("SUP");
            return Api.Id("INSERT INTO supplier (code, description, refport) VALUES (@p0, 'Test supplier', @p1) RETURNING id", code, a.PortId);
        }

        /// <summary>A booking of the account's client at its port, due the given minutes from now.</summary>
        static (long Id, string Number) Booking(Account a, long? supplier = null, long? vehicle = null, int minutes = 1440, string reference = null)
        {
            // Every booking gets status 1 and two passengers. Its bookingdate is the database's
            // local time plus the given minutes, so the default of 1440 puts it a day ahead, and
            // the ordering tests pass smaller gaps such as 60 and 120.
            var number = Api.Unique("B");
            // The casts to object let ?? fall back to DBNull.Value when a nullable has no value,
            // so the column is written as SQL NULL.
            var id = Api.Id("INSERT INTO booking (bookingnumber, refclient, refport, refsupplier, refvehicle, bookingdate, clientreferenceno, noofpax, refbookingstatus) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, localtimestamp + make_interval(mins => @p5), @p6, 2, 1) RETURNING id",
                number, a.ClientId, a.PortId, (object)supplier ?? DBNull.Value, (object)vehicle ?? DBNull.Value, minutes, (object)reference ?? DBNull.Value);
            // Both values are returned because SQL checks go by id while several endpoints take
            // the booking number.
            return (id, number);
        }

        /// <summary>
        /// Every call also inserts a new SED vehicle type row, so no two cars share a type id. The
        /// type filter test still finds the car by the code SED. Every car gets the same fixed
        /// position and speed, which the Driver and VehiclesByPort tests assert.
        /// </summary>
        static long Vehicle(Account a, string rego, string tracker = null, bool available = true)
        {
            var type = Api.Id("INSERT INTO vehicletype (code, description) VALUES ('SED', 'Sedan') RETURNING id");
            // The rego doubles as the vehicle code. When no tracker is given, trackerid is NULL,
            // which VehicleTracking answers with its no-tracker text.
            return Api.Id("INSERT INTO vehicle (code, regonumber, refvehicletype, colour, make, model, refport, trackerid, isavailable, latitude, longitude, speed, lastlocationupdate) " +
                "VALUES (@p0, @p0, @p1, 'Black', 'Audi', 'A6', @p2, @p3, @p4, -33.9, 151.2, 42.5, localtimestamp) RETURNING id",
                rego, type, a.PortId, (object)tracker ?? DBNull.Value, available);
        }

        /// <summary>
        /// The chauffeur status is fixed at 3, the value VehiclesByPort is expected to echo as
        /// ChauffeurStatusId. A null vehicle leaves the chauffeur without a car.
        /// </summary>
        static long Chauffeur(Account a, string name, long? vehicle) =>
            Api.Id("INSERT INTO chauffeur (code, name, mobilenumber, refport, refvehicle, refchauffeurstatus) VALUES (@p0, @p0, '0400 111 222', @p1, @p2, 3) RETURNING id",
                name, a.PortId, (object)vehicle ?? DBNull.Value);

        /// <summary>
        /// publishdatetime is daysAgo days before now, so a negative value dates the message in the
        /// future: -400 gives a time 400 days ahead. Content is 'Body of ' plus the title, which
        /// the read tests compare against. Message group and both statuses start at 1.
        /// </summary>
        static long Message(Account a, string title, int daysAgo) =>
            Api.Id("INSERT INTO pushnotificationmessage (refcontact, title, content, refmessagegroup, refpushnotificationstatus, refpushstatus, publishdatetime) " +
                "VALUES (@p0, @p1, 'Body of ' || @p1, 1, 1, 1, localtimestamp - make_interval(days => @p2)) RETURNING id", a.ContactId, title, daysAgo);

        /// <summary>
        /// Formats now, shifted by days, as 17 digits: day, month, four-digit year, hour, minute,
        /// second, milliseconds. This is the form the export endpoints require. Sync(-1) marks a
        /// point one day back, so rows created or cancelled since then count as new.
        /// </summary>
        static string Sync(int days) => DateTime.Now.AddDays(days).ToString("ddMMyyyyHHmmssfff");

        // --- Suppliers

        [Fact]
        public void BookingsBySupplierListsTheSuppliersActiveJobsWithTheirDetails()
        {
            var a = Api.NewAccount();
            var supplier = Supplier(a, out var code);
            // The 60 and 120 minute offsets fix the expected order of the answer, soonest first.
            var first = Booking(a, supplier, minutes: 60);
            var second = Booking(a, supplier, minutes: 120);
            var cancelled = Booking(a, supplier);
            // Status 12 goes on the booking named cancelled, and the answer must leave it out. The
            // answer must also leave out the next booking, which has no supplier.
            Api.Sql("UPDATE booking SET refbookingstatus = 12 WHERE id = @p0", cancelled.Id);
            Booking(a);
            // The points go in as type 2 and then type 1, yet the answer must list type 1 first,
            // so the order comes from the endpoint and not from insertion.
            Api.Sql("INSERT INTO bookingpoint (refbooking, refbookingpointtype, addressline, suburbname) VALUES (@p0, 2, 'Terminal 1', 'Mascot'), (@p0, 1, '1 George St', 'Sydney')", first.Id);
            var passenger = Api.Id("INSERT INTO passenger (refclient, firstname, lastname, phoneno) VALUES (@p0, 'Pat', 'Rider', '0400') RETURNING id", a.ClientId);
            Api.Sql("INSERT INTO bookingpassenger (refbooking, refpassenger) VALUES (@p0, @p1)", first.Id, passenger);
            var request = Api.Id("INSERT INTO request (code, description) VALUES ('CS', 'Child seat') RETURNING id");
            Api.Sql("INSERT INTO bookingrequest (refbooking, refrequest) VALUES (@p0, @p1)", first.Id, request);

            // The code is sent lower-cased, so the supplier lookup must match it regardless of
            // case.
            var (status, body) = Api.Post("api/BookingsBySupplier", new { SupplierCode = code.ToLower(), SupplierPort = a.PortId }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { first.Number, second.Number }, body.Select(b => (string)b["BookingNumber"]));
            Assert.Equal(a.AccountNo, (string)body[0]["AccountNumber"]);
            Assert.Equal(new[] { "1 George St", "Terminal 1" }, body[0]["BookingPointList"].Select(p => (string)p["AddressLine"]));
            Assert.Equal("Rider", (string)body[0]["BookingPassengerList"].Single()["LastName"]);
            Assert.Equal("Child seat", (string)body[0]["BookingRequestList"].Single()["RequestDescription"]);
            // The second booking has no points and must still come back, with an empty list.
            Assert.Empty(body[1]["BookingPointList"]);
        }

        [Fact]
        public void SendSupplierConfirmationNumberWritesTheConfirmationDriverAndCarOnTheBooking()
        {
            var a = Api.NewAccount();
            var booking = Booking(a, Supplier(a, out _));

            var (status, _) = Api.Post("api/SendSupplierConfirmationNumber", new { BookingNumber = booking.Number, SupplierConfirmationNo = "CONF-9", OffloadCost = 85.5m,
                DriverName = "Sam Wheeler", DriverMobileNumber = "0411 000 999", RegoNumber = "XYZ123", Viewed = true }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            // concat_ws skips NULLs and the CASE has no ELSE, so 'True' appears only when
            // supplierviewed is true. Any column the endpoint did not write would drop out and
            // shorten the string.
            Assert.Equal("CONF-9|85.5|Sam Wheeler|0411 000 999|XYZ123|True", Api.Sql("SELECT concat_ws('|', supplierconfirmationno, costoffload, offloadchauffername, " +
                "offloadmobilenumber, offloadregonumber, CASE WHEN supplierviewed THEN 'True' END) FROM booking WHERE id = @p0", booking.Id));
        }

        [Fact]
        public void ExportBookingListGivesTheNewBookingsOfThePortsAndSuppliersSinceTheSyncTime()
        {
            var a = Api.NewAccount();
            var supplier = Supplier(a, out _);
            var first = Booking(a, supplier);
            var second = Booking(a, supplier);
            Booking(a);
            // This booking belongs to the supplier but is marked as created three days back,
            // before the one-day sync point, so the export must skip it.
            var old = Booking(a, supplier);
            Api.Sql("UPDATE booking SET created = localtimestamp - interval '3 days' WHERE id = @p0", old.Id);
            Api.Sql("INSERT INTO bookingpoint (refbooking, refbookingpointtype, addressline) VALUES (@p0, 1, 'Pickup street')", second.Id);

            // Supplier ids are given between tildes, as ~id~.
            var (status, body) = Api.Get($"api/ExportBookingList?portIds={a.PortId}&supplierIds=~{supplier}~&isModified=false&syncDateTime={Sync(-1)}", a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            // ExternalId carries the booking's own id. The booking without a supplier and the old
            // booking are both absent.
            Assert.Equal(new[] { first.Id, second.Id }, body.Select(b => (long)b["ExternalId"]));
            Assert.Equal("Pickup street", (string)body[1]["BookingPointList"].Single()["AddressLine"]);
            Assert.Empty(body[0]["BookingPointList"]);
        }

        [Fact]
        public void UpdateExportBookingMarksTheBookingsExportedUntilTheyChangeAgain()
        {
            var a = Api.NewAccount();
            var supplier = Supplier(a, out _);
            var first = Booking(a, supplier);
            var second = Booking(a, supplier);
            // The isModified value is appended on each call, so one query string serves both the
            // new and the modified listings.
            var list = $"api/ExportBookingList?portIds={a.PortId}&supplierIds={supplier}&syncDateTime={Sync(-1)}&isModified=";

            // The body is the id list serialized as a JSON string, for example "12,13", not an
            // object. The theory case that sends an object with BookingDetails is refused.
            var (status, _) = Api.Post("api/UpdateExportBooking", JsonConvert.SerializeObject($"{first.Id},{second.Id}"), a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            // Once exported, the bookings appear in neither listing.
            Assert.Empty(Api.Get(list + "false", a.Token).Body);
            Assert.Empty(Api.Get(list + "true", a.Token).Body);
            // Moving modified one minute into the future makes the second booking changed after
            // its export, so it alone comes back under isModified=true.
            Api.Sql("UPDATE booking SET modified = localtimestamp + interval '1 minute' WHERE id = @p0", second.Id);
            Assert.Equal(second.Id, (long)Api.Get(list + "true", a.Token).Body.Single()["Id"]);
        }

        [Fact]
        public void ExportCancelBookingGivesTheCancellationsSinceTheSyncTime()
        {
            var a = Api.NewAccount();
            var recent = Booking(a);
            var old = Booking(a);
            Booking(a);
            // The recent booking is cancelled now and the old one five days back. With a sync
            // point two days back only the recent one qualifies, and the third booking is never
            // cancelled.
            Api.Sql("UPDATE booking SET refbookingstatus = 12, cancelreason = 'Plans changed', cancelnumber = 'CN-' || id, " +
                "bookingcanceldate = localtimestamp - make_interval(days => CASE WHEN id = @p0 THEN 0 ELSE 5 END) WHERE id IN (@p0, @p1)", recent.Id, old.Id);

            // An empty supplierIds is accepted, and the port alone selects the cancellations.
            var (status, body) = Api.Get($"api/ExportCancelBooking?portIds={a.PortId}&supplierIds=&syncDateTime={Sync(-2)}", a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            var item = body.Single();
            Assert.Equal(recent.Number, (string)item["BookingNumber"]);
            Assert.Equal("CN-" + recent.Id, (string)item["CancelNumber"]);
            Assert.Equal("Plans changed", (string)item["CancelReason"]);
        }

        [Fact]
        public void ImportBookingResultStoresThePriceAndTheExtrasOfEachJob()
        {
            var a = Api.NewAccount();
            // Results are matched to bookings by client reference number, so the booking carries a
            // unique one.
            var reference = Api.Unique("PO");
            var booking = Booking(a, reference: reference);
            var results = new[] { new { ClientReferenceNo = reference, PriceComputed = 120.5m, DateCompleted = new DateTime(2026, 12, 1, 15, 30, 0),
                BookingSundriesList = new[] { new { Code = "PK", Description = "Parking", Amount = 12.25m }, new { Code = "TL", Description = "Toll", Amount = 7.5m } } } };

            var (status, _) = Api.Post("api/ImportBookingResult", results, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            // The price and completion time go on the booking and the sundries go into
            // importedsundry rows. string_agg sorts by code, so the check does not depend on
            // insert order.
            Assert.Equal("120.5|2026-12-01 15:30:00", Api.Sql("SELECT pricecomputed || '|' || datecompleted FROM booking WHERE id = @p0", booking.Id));
            Assert.Equal("PK 12.25,TL 7.5", Api.Sql("SELECT string_agg(code || ' ' || amount, ',' ORDER BY code) FROM importedsundry WHERE refbooking = @p0", booking.Id));
        }

        // --- Dispatch and vehicles

        [Fact]
        public void DriverGivesTheChauffeurAndCarOfTheBooking()
        {
            var a = Api.NewAccount();
            var vehicle = Vehicle(a, "DRV001", "TRK1");
            var chauffeur = Chauffeur(a, "Chris Driver", vehicle);
            var booking = Booking(a);
            // The chauffeur is linked to the booking only here, and the booking has no vehicle of
            // its own. The rego, tracker and latitude in the answer must therefore come through
            // the chauffeur's car.
            Api.Sql("UPDATE booking SET refchauffeur = @p1 WHERE id = @p0", booking.Id, chauffeur);

            var (status, body) = Api.Post("api/Driver", new { BookingId = booking.Id, BookingApiKey = a.ApiKey }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(chauffeur, (long)body["DriverId"]);
            Assert.Equal("Chris Driver", (string)body["DriverName"]);
            Assert.Equal("DRV001", (string)body["RegoNumber"]);
            Assert.Equal("TRK1", (string)body["TrackerId"]);
            Assert.Equal(-33.9, (double)body["Latitude"]);
        }

        [Fact]
        public void ChauffeursByPortListsThePortsChauffeursWithTheirCars()
        {
            var a = Api.NewAccount();
            var first = Chauffeur(a, "Ann Able", Vehicle(a, "CHF001"));
            var second = Chauffeur(a, "Bob Baker", null);

            var (status, body) = Api.Post("api/ChauffeursByPort", new { PortId = a.PortId }, a.Token);
            // Adding ChauffeurId narrows the answer to that one chauffeur.
            var one = Api.Post("api/ChauffeursByPort", new { PortId = a.PortId, ChauffeurId = second }, a.Token).Body;

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { first, second }, body.Select(c => (long)c["ChauffeurId"]));
            Assert.Equal("CHF001", (string)body[0]["Vehicle"]["RegoNumber"]);
            // A chauffeur without a car gets a JSON null Vehicle rather than an empty object.
            Assert.Equal(JTokenType.Null, body[1]["Vehicle"].Type);
            Assert.Equal("Bob Baker", (string)one.Single()["Name"]);
        }

        [Fact]
        public void GetAvailableVehiclesByPortKeepsTheCarsFreeForTheNextHour()
        {
            var a = Api.NewAccount();
            var free = Vehicle(a, "AV001");
            var soon = Vehicle(a, "AV002");
            var later = Vehicle(a, "AV003");
            // This car is marked unavailable and must be left out even though it has no bookings.
            Vehicle(a, "AV004", available: false);
            var sensitive = Vehicle(a, "AV005");
            // A car booked 30 minutes ahead is busy within the next hour and drops out. The car
            // booked at 180 and 240 minutes stays, and its NextBooking must be the earlier of the
            // two.
            Booking(a, vehicle: soon, minutes: 30);
            var next = Booking(a, vehicle: later, minutes: 180);
            Booking(a, vehicle: later, minutes: 240);
            // A booking soon, but of a passenger at sensitivity level 3, leaves the car available.
            var passenger = Api.Id("INSERT INTO passenger (refclient, refsensitivitylevel) VALUES (@p0, 3) RETURNING id", a.ClientId);
            Api.Sql("INSERT INTO bookingpassenger (refbooking, refpassenger) VALUES (@p0, @p1)", Booking(a, vehicle: sensitive, minutes: 30).Id, passenger);

            var (status, body) = Api.Post("api/GetAvailableVehiclesByPort", new { PortId = a.PortId }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { free, later, sensitive }, body.Select(v => (long)v["VehicleId"]));
            // The free car has no booking at all, so its NextBooking is null.
            Assert.Equal(JTokenType.Null, body[0]["NextBooking"].Type);
            Assert.Equal(next.Number, (string)body[1]["NextBooking"]["BookingNumber"]);
            Assert.Equal(3, (long)body[2]["NextBooking"]["ClientSensitivityLevel"]);
        }

        [Fact]
        public void VehicleListsAllCarsOrThoseOfOneType()
        {
            var a = Api.NewAccount();
            // A unique rego makes the car identifiable among cars from other tests, since these
            // requests name no port.
            var id = Vehicle(a, Api.Unique("VL"));
            Assert.Contains(Api.Get("api/Vehicle", a.Token).Body, v => (long)v["Id"] == id);
            Assert.Contains(Api.Get("api/Vehicle?vehicleType=SED", a.Token).Body, v => (long)v["Id"] == id);
            // A type code that no car has gives an empty list.
            Assert.Empty(Api.Get("api/Vehicle?vehicleType=" + Api.Unique("T"), a.Token).Body);
        }

        [Fact]
        public void VehiclesByPortGivesEachCarsPositionAndChauffeur()
        {
            var a = Api.NewAccount();
            var chauffeur = Chauffeur(a, "Dee Driver", Vehicle(a, "VP001"));
            // The unavailable car is still listed here, unlike in GetAvailableVehiclesByPort, and
            // its ChauffeurId is null because no chauffeur drives it.
            Vehicle(a, "VP002", available: false);

            var (status, body) = Api.Post("api/VehiclesByPort", new { PortId = a.PortId }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { "VP001", "VP002" }, body.Select(v => (string)v["RegoNumber"]));
            Assert.Equal(42.5, (double)body[0]["Speed"]);
            Assert.Equal(chauffeur, (long)body[0]["ChauffeurId"]);
            Assert.Equal(3, (long)body[0]["ChauffeurStatusId"]);
            Assert.Equal(JTokenType.Null, body[1]["ChauffeurId"].Type);
        }

        [Fact]
        public void VehicleTrackingAsksTheTrackerForTheBookingsCar()
        {
            var a = Api.NewAccount();
            var booking = Booking(a, vehicle: Vehicle(a, "TRK001", "TRK1"));

            var (status, body) = Api.Post("api/VehicleTracking", new { BookingNumber = booking.Number, BookingApiKey = a.ApiKey }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("TRK1", (string)body["tracker_id"]);
            // These coordinates differ from the -33.9 and 151.2 that Vehicle stores, so the
            // position must come from the tracker lookup for TRK1 and not from the vehicle row.
            Assert.Equal(-33.92, (double)body["lat"]);
            Assert.Equal(151.185, (double)body["lng"]);
        }

        [Fact]
        public void VehicleTrackingAnswersInWordsWhenThereIsNoTrackerOrPosition()
        {
            var a = Api.NewAccount();
            var untracked = Booking(a, vehicle: Vehicle(a, "TRK002"));
            var unknown = Booking(a, vehicle: Vehicle(a, "TRK003", "TRK-UNKNOWN"));

            // Here the answer body is a plain JSON string, not an object. A car with no tracker id
            // gives a text ending in the booking number, and a tracker with no known trip gives a
            // second fixed text.
            Assert.Equal("Couldn't get vehicle tracker Id for booking. " + untracked.Number,
                (string)Api.Post("api/VehicleTracking", new { BookingNumber = untracked.Number, BookingApiKey = a.ApiKey }, a.Token).Body);
            Assert.Equal("Vehicle Trip not statrted yet.",
                (string)Api.Post("api/VehicleTracking", new { BookingNumber = unknown.Number, BookingApiKey = a.ApiKey }, a.Token).Body);
        }

        // --- Push messages

        [Fact]
        public void PushNotificationRegistersTheDeviceWithTheIdsOfItsLevels()
        {
            var a = Api.NewAccount();
            // Unique level names keep the lookup from matching levels that other tests insert.
            string bookings = Api.Unique("Bookings"), news = Api.Unique("News");
            var first = Api.Id("INSERT INTO subscriptionlevel (description) VALUES (@p0) RETURNING id", bookings);
            var second = Api.Id("INSERT INTO subscriptionlevel (description) VALUES (@p0) RETURNING id", news);
            // Body builds the request from the given level names, so the two calls differ only in
            // their levels.
            object Body(params string[] levels) => new { UserId = a.ContactId, DeviceInformation = "phone-1", SubscriptionLevel = levels, SubscriptionStatus = "Active", BookingApiKey = a.ApiKey };

            var (status, body) = Api.Post("api/PushNotification", Body(bookings, news), a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Success", (string)body);
            // Level names are stored as their ids in a tilde-delimited string; ids 5 and 6, for
            // example, give ~5~6~.
            Assert.Equal($"~{first}~{second}~", Api.Sql("SELECT delimitedsubscriptionlevelids FROM pushnotification WHERE refcontact = @p0", a.ContactId));

            Api.Post("api/PushNotification", Body(news), a.Token);
            // string_agg over all of the contact's rows yields only ~second~, which shows the
            // second call replaced the device's row instead of adding another one.
            Assert.Equal($"~{second}~", Api.Sql("SELECT string_agg(delimitedsubscriptionlevelids, ',') FROM pushnotification WHERE refcontact = @p0", a.ContactId));
        }

        [Fact]
        public void PushNotificationMessageCreatesTheMessageAndGivesItsId()
        {
            var a = Api.NewAccount();

            var (status, body) = Api.Post("api/PushNotificationMessage", new { UserId = a.ContactId, Title = "Your car is here", Content = "Look for XYZ123",
                RefMessageGroup = 2, RefPushNotificationStatus = 1, RefPushStatus = 1, PublishDateTime = new DateTime(2026, 12, 2, 8, 0, 0), PushNotification = true, BookingApiKey = a.ApiKey }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            // The answer body is the new message id. The boolean pushnotification column turns
            // into PostgreSQL's text form t inside concat_ws.
            Assert.Equal("Your car is here|Look for XYZ123|2026-12-02 08:00:00|t",
                Api.Sql("SELECT concat_ws('|', title, content, publishdatetime, pushnotification) FROM pushnotificationmessage WHERE id = @p0 AND refcontact = @p1", (int)body, a.ContactId));
        }

        [Fact]
        public void UpdateNotificationMessageChangesTheStatusesAndGivesBackTheKnownMessages()
        {
            var a = Api.NewAccount();
            var first = Message(a, "First", 0);
            var second = Message(a, "Second", 0);

            // The third item names an id that no message has; it is left out of the answer without
            // failing the call.
            var (status, body) = Api.Post("api/UpdateNotificationMessage", new object[] { new { Id = first, RefPushNotificationStatus = 2, BookingApiKey = a.ApiKey },
                new { Id = second, RefPushStatus = 3, BookingApiKey = a.ApiKey }, new { Id = int.MaxValue, RefPushStatus = 3, BookingApiKey = a.ApiKey } }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            // Each item changes only the status it sets: the first message keeps push status 1,
            // and the second keeps notification status 1.
            Assert.Equal(new[] { "2 1 Body of First", "1 3 Body of Second" }, body.Select(m => $"{m["RefPushNotificationStatus"]} {m["RefPushStatus"]} {m["Content"]}"));
            // Taking the max of each column over the two messages confirms that both updates were
            // stored.
            Assert.Equal("2,3", Api.Sql("SELECT max(refpushnotificationstatus) || ',' || max(refpushstatus) FROM pushnotificationmessage WHERE refcontact = @p0", a.ContactId));
        }

        [Fact]
        public void ReadNotificationMessageGivesTheUsersMessagesSinceTheDayNewestFirst()
        {
            var a = Api.NewAccount();
            var older = Message(a, "Older", 1);
            var newer = Message(a, "Newer", 0);
            Message(a, "Too old", 5);
            Message(Api.NewAccount(), "Someone else's", 0);

            // A FromDate two days back takes the messages from today and yesterday but not the one
            // five days old. The other account's message is excluded by contact.
            var (status, body) = Api.Post("api/ReadNotificationMessage", new { UserId = a.ContactId, FromDate = DateTime.Now.AddDays(-2), BookingApiKey = a.ApiKey }, a.Token);

            Assert.Equal(HttpStatusCode.OK, status);
            // Newest first puts today's message ahead of yesterday's.
            Assert.Equal(new[] { newer, older }, body.Select(m => (long)m["Id"]));
            Assert.Equal("Body of Newer", (string)body[0]["Content"]);
        }

        [Fact]
        public void GetAllPushNotificationMessageGivesEveryMessageSinceTheTimeWithoutAToken()
        {
            var a = Api.NewAccount();
            // A daysAgo of -400 publishes the message 400 days ahead, far past the times the other
            // tests here use, so a FromDate 399 days ahead isolates it.
            var id = Message(a, "Broadcast", -400);

            // No token is sent, and the call still succeeds.
            var (status, body) = Api.Post("api/GetAllPushNotificationMessage", new { FromDate = DateTime.Now.AddDays(399) }, null);

            Assert.Equal(HttpStatusCode.OK, status);
            var message = body.Single(m => (long)m["Id"] == id);
            Assert.Equal(a.ContactId, (long)message["ContactId"]);
            Assert.Equal("Broadcast", (string)message["Title"]);
            // Every returned message is at or after FromDate; the check allows a day of slack.
            Assert.DoesNotContain(body, m => (DateTime)m["PublishDateTime"] < DateTime.Now.AddDays(398));
        }

        // --- Checks and error paths

        [Theory]
        [InlineData("BookingsBySupplier", "null", "Invalid or empty bookingsBySupplierBodyModel")]
        [InlineData("BookingsBySupplier", "{\"SupplierCode\":\" \"}", "Supplier Code could not be empty. Please request Maintenance data first.")]
        [InlineData("SendSupplierConfirmationNumber", "null", "Invalid or empty SendSupplierConfirmationNumber")]
        [InlineData("UpdateExportBooking", "{\"BookingDetails\":\"1\"}", "Invalid or empty UpdateExportBooking")]
        [InlineData("ImportBookingResult", "null", "Invalid or empty saveBookingResult")]
        [InlineData("Driver", "null", "Invalid or empty driverBodyModel")]
        [InlineData("Driver", "{\"BookingId\":1,\"BookingApiKey\":\"\"}", "Invalid or empty api key")]
        [InlineData("ChauffeursByPort", "null", "Invalid or empty PortInformation")]
        [InlineData("ChauffeursByPort", "{\"PortId\":0}", "Invalid or empty port id.")]
        [InlineData("GetAvailableVehiclesByPort", "null", "Invalid or empty portBodyModel")]
        [InlineData("VehiclesByPort", "null", "Invalid or empty portBodyModel")]
        [InlineData("VehicleTracking", "null", "Invalid vehicle tracking")]
        [InlineData("VehicleTracking", "{\"BookingApiKey\":\"k\"}", "Please provide booking number to track vehicle.")]
        [InlineData("PushNotification", "null", "Invalid or empty UpdateNotification")]
        [InlineData("PushNotification", "{\"UserId\":1,\"SubscriptionLevel\":[]}", "Invalid or empty api key")]
        [InlineData("PushNotification", "{\"UserId\":1,\"SubscriptionLevel\":[\"NoSuchLevel\"],\"BookingApiKey\":\"k\"}", "Invalid subscription level")]
        [InlineData("PushNotificationMessage", "null", "Invalid or empty MessageBody")]
        [InlineData("UpdateNotificationMessage", "[null]", "Invalid or empty MessageBody")]
        [InlineData("UpdateNotificationMessage", "[{\"Id\":1}]", "Invalid or empty api key")]
        [InlineData("ReadNotificationMessage", "null", "Invalid or empty NotificationInformation")]
        [InlineData("GetAllPushNotificationMessage", "null", "Invalid or empty NotificationInformation")]
        public void AMissingBodyOrFieldIsRefusedAsAnInvalidParameter(string endpoint, string body, string message)
        {
            // Each case posts the raw JSON text, often the literal null. It expects 400, with the
            // reason after the fixed 'Invalid Parameter Value: ' prefix.
            var (status, answer) = Api.Post("api/" + endpoint, body, Api.NewAccount().Token);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid Parameter Value: " + message, (string)answer["message"]);
        }

        [Theory]
        [InlineData("ExportBookingList", "&isModified=false&syncDateTime=", "SyncDate could not be empty.")]
        [InlineData("ExportCancelBooking", "&syncDateTime=2026-12-01", "Invalid SyncDate format. Use: ddMMyyyyHHmmssfff")]
        public void TheExportsRefuseAMissingOrMalformedSyncTime(string endpoint, string query, string message)
        {
            // portIds and supplierIds are valid, so only the sync time can cause the refusal: in
            // one case it is empty, in the other an ISO date instead of ddMMyyyyHHmmssfff.
            var (status, answer) = Api.Get($"api/{endpoint}?portIds=1&supplierIds=1{query}", Api.NewAccount().Token);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid Parameter Value: " + message, (string)answer["message"]);
        }

        [Fact]
        public void UnknownRowsAndWrongKeysEndInTheControllersErrorAnswers()
        {
            var a = Api.NewAccount();
            var other = Api.NewAccount();
            var booking = Booking(a, vehicle: Vehicle(a, "ERR001", "TRK2"), reference: Api.Unique("PO"));
            // Error expects a 500 and joins every property value of the error object with ' / ',
            // giving the general message followed by the reason.
            string Error(string endpoint, object body)
            {
                var (status, answer) = Api.Post("api/" + endpoint, body, a.Token);
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                return string.Join(" / ", ((JObject)answer).Properties().Select(p => (string)p.Value));
            }

            // Without a token, Driver answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Driver", new { BookingId = booking.Id, BookingApiKey = a.ApiKey }, null).Status);
            Assert.Equal("Could not send supplier confirmation number / Invalid booking number.", Error("SendSupplierConfirmationNumber", new { BookingNumber = booking.Number }));
            // The first result matches the booking but the second names an unknown reference. The
            // price check that follows shows the matching one was not stored either, so the batch
            // fails as a whole.
            Assert.Equal("Could not SaveImportBookingResults / Invalid client reference number: NOPE", Error("ImportBookingResult", new[] {
                new { ClientReferenceNo = (string)Api.Sql("SELECT clientreferenceno FROM booking WHERE id = @p0", booking.Id), PriceComputed = 1m }, new { ClientReferenceNo = "NOPE", PriceComputed = 2m } }));
            Assert.Equal(DBNull.Value, Api.Sql("SELECT pricecomputed FROM booking WHERE id = @p0", booking.Id));
            Assert.Equal("Could not get driver details / Invalid API key.", Error("Driver", new { BookingId = booking.Id, BookingApiKey = "wrong" }));
            // long.MaxValue is used as a port id that no port has.
            Assert.Equal("Could not get chauffeurs by port. / Invalid Port Id.", Error("ChauffeursByPort", new { PortId = long.MaxValue }));
            // The chauffeur exists but belongs to the other account's port, so this port refuses
            // it.
            Assert.Equal("Could not get chauffeurs by port. / Invalid Chuaffeur Id.", Error("ChauffeursByPort", new { PortId = a.PortId, ChauffeurId = Chauffeur(other, "Elsewhere", null) }));
            Assert.Equal("Could not coordinate of vehicle. / Invalid API Key.", Error("VehicleTracking", new { BookingNumber = booking.Number, BookingApiKey = "wrong" }));
            Assert.Equal("Could not create message / Invalid API key.", Error("PushNotificationMessage", new { UserId = a.ContactId, Title = "x", BookingApiKey = "wrong" }));
            // The API key is right, but the user is another account's contact.
            Assert.Equal("Could not create message / Invalid user id.", Error("PushNotificationMessage", new { UserId = other.ContactId, Title = "x", BookingApiKey = a.ApiKey }));
            Assert.Equal("Could not get message / Invalid user id.", Error("ReadNotificationMessage", new { UserId = other.ContactId, FromDate = DateTime.Now, BookingApiKey = a.ApiKey }));
        }
    }
}
