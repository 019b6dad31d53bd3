/*
 * Integration tests that post JSON to the running quote, toll, sundry, parking-charge and invoice
 * endpoints and check prices and error replies against rows seeded directly in the database. Small
 * helpers build the data: a state and suburbs, directed suburb distances, vehicle types each with
 * one 'Standard' rate at the account's port, facilities, and booking-point lists sent in reverse
 * order. Each test starts from a new account and uniquely named rows, so data left in the shared
 * tables by other tests does not change the expected numbers. Tests that geocode or ask for tolls
 * call MapsParameters first so the service reads the local geocode and toll addresses.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    /// <summary>
    /// Quotes by suburbs and by GPS points, with sundries; toll charges, booking sundries, fixed
    /// parking charges and the invoice check.
    /// </summary>
    public class QuoteTests
    {
        /// <summary>
        /// Base address of the local helper services on the loopback interface; the port comes from
        /// CBAPI_HTTP or defaults to 8090, and the trailing slash lets "geocode" and "toll" be
        /// appended directly.
        /// </summary>
        static readonly string Http = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("CBAPI_HTTP") ?? "8090") + "/";

        /// <summary>Points the maps helpers at this run's stand-in services.</summary>
        static void MapsParameters()
        {
            // Each parameter is upserted, so a second call, or a value left by an earlier run,
            // overwrites the row instead of failing on the unique name.
            foreach (var (name, value) in new[] { ("HEREMAP.REVERSEGEOCODE", Http + "geocode"), ("HEREMAP.TOLLAPI", Http + "toll"), ("HEREMAP.APIKEY", "test-maps-key") })
                Api.Sql("INSERT INTO parameters (name, value) VALUES (@p0, @p1) ON CONFLICT (name) DO UPDATE SET value = @p1", name, value);
        }

        /// <summary>
        /// Returns the id of the state with this code and creates the row on first use. When
        /// several rows share the code, min(id) picks the lowest, so every call gets the same id.
        /// </summary>
        static long State(string code)
        {
            Api.Sql("INSERT INTO state (code, description) SELECT @p0, @p0 WHERE NOT EXISTS (SELECT 1 FROM state WHERE code = @p0)", code);
            return Api.Id("SELECT min(id) FROM state WHERE code = @p0", code);
        }

        /// <summary>
        /// Each call inserts a new suburb under NSW; without a name it gets a unique one, so
        /// suburbs from different tests never share a name.
        /// </summary>
        static long Suburb(string name = null) =>
            Api.Id("INSERT INTO suburb (description, refstate) VALUES (@p0, @p1) RETURNING id", name ?? Api.Unique("Suburb"), State("NSW"));

        /// <summary>
        /// Stores one directed row per call. The first test stores s3 to s2 for a leg that runs s2
        /// to s3 and still expects its 5 km to count towards the 17 km total.
        /// </summary>
        static void Distance(long from, long to, int km) => Api.Sql("INSERT INTO suburbdistance VALUES (@p0, @p1, @p2)", from, to, km);

        /// <summary>A vehicle type with its rate at the port (base, per km, per stop, per hour from 2 hours, levy 4.40).</summary>
        static long VehicleType(long port, decimal basefare, decimal perkm, decimal perstop = 0, decimal perhour = 0, bool ofPort = true, string toll = null)
        {
            // The type gets a unique code and, through tollvehicletype, the toll group the toll
            // test relies on; null leaves it without a group.
            var id = Api.Id("INSERT INTO vehicletype (code, description, maxbaggage, maxspace, tollvehicletype) VALUES (@p0, @p0, '3 bags', 'boot', @p1) RETURNING id", Api.Unique("VT"), toll);
            // Every rate has minimumhours 2 and levy 4.40, and the levy and hourly assertions
            // depend on these two values.
            Api.Sql("INSERT INTO quoterate (refport, refvehicletype, ratetype, basefare, perkm, perstop, perhour, minimumhours, levy) VALUES (@p0, @p1, 'Standard', @p2, @p3, @p4, @p5, 2, 4.40)", port, id, basefare, perkm, perstop, perhour);
            // With ofPort false the type has a rate but no link to the port. The first test
            // expects such a type to be left out of a port-wide quote but priced when it is
            // requested by id.
            if (ofPort) Api.Sql("INSERT INTO portvehicletype VALUES (@p0, @p1)", port, id);
            return id;
        }

        /// <summary>
        /// Facilities serve as the locality ids in the sundry and parking tests; each has a unique
        /// code at the given port.
        /// </summary>
        static long Facility(long port) => Api.Id("INSERT INTO facility (code, description, refport) VALUES (@p0, @p0, @p1) RETURNING id", Api.Unique("F"), port);

        /// <summary>Pickup, vias (listed in reverse to show they go by LegNo) and drop-off by suburb.</summary>
        static object[] Points(params long[] suburbs) => suburbs.Select((s, i) => (object)new
        {
            // The first suburb is the pickup (1), the last is the drop-off (2) and any between are
            // vias (3). A single suburb counts as a pickup because index 0 is tested first. For
            // Points(s1, s2, s3) the request holds drop-off s3 with LegNo 2, then via s2 with
            // LegNo 1, then pickup s1 with LegNo 0.
            RefBookingPointType = i == 0 ? 1 : i == suburbs.Length - 1 ? 2 : 3, RefSuburb = s, LegNo = i
        }).Reverse().ToArray();

        /// <summary>
        /// Single throws unless exactly one quote has this vehicle type, so a missing or duplicated
        /// price also fails the test.
        /// </summary>
        static JToken For(JToken quotes, long vehicleType) => quotes.Single(q => (long)q["RefVehicleType"] == vehicleType);

        [Fact]
        public void GetQuotePricesEveryTypeOfThePortOverTheLegsAndByTheHourWhenAsDirected()
        {
            var a = Api.NewAccount();
            long s1 = Suburb(), s2 = Suburb(), s3 = Suburb();
            Distance(s1, s2, 12);
            Distance(s3, s2, 5);
            var sedan = VehicleType(a.PortId, 50, 2.5m, 10, 80);
            var van = VehicleType(a.PortId, 70, 3, 15, 110);
            var other = VehicleType(a.PortId, 40, 1, 0, 60, ofPort: false);

            // Without RefVehicleTypeRequest the reply covers the port's types only: sedan and van,
            // not other. The legs s1 to s2 (12 km) and s2 to s3 (5 km) give 17 km and one via
            // stop. The sedan therefore costs 50 + 2.5 × 17 + 10 = 102.5 and the van 70 + 3 × 17 +
            // 15 = 136.
            var (status, body) = Api.Post("api/GetQuote", new { BookingApiKey = a.ApiKey, RefPort = a.PortId, BookingPointList = Points(s1, s2, s3) }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(2, body.Count());
            Assert.Equal(50 + 2.5m * 17 + 10, (decimal)For(body, sedan)["PriceCost"]);
            Assert.Equal(70 + 3m * 17 + 15, (decimal)For(body, van)["PriceCost"]);
            Assert.Equal("Distance", (string)For(body, van)["PriceCalculationMethod"]);
            // The levy is reported in its own field, and the PriceCost values above leave it out.
            Assert.Equal(4.40m, (decimal)For(body, van)["Levy"]);

            (status, body) = Api.Post("api/GetQuote", new
            {
                BookingApiKey = a.ApiKey, RefPort = a.PortId, RefVehicleTypeRequest = other.ToString(), BookByHour = true,
                BookingDate = "2030-01-10T09:00:00", EstimatedEndTime = "2030-01-10T12:30:00", BookingPointList = Points(s1, s3)
            }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            var hourly = body.Single();
            Assert.Equal(other, (long)hourly["RefVehicleType"]);
            Assert.Equal("Hourly", (string)hourly["PriceCalculationMethod"]);
            // Booking by the hour from 09:00 to 12:30 gives 3.5 hours, which is above the two-hour
            // minimum. The price is 40 + 60 × 3.5 = 250, with no distance part.
            Assert.Equal(40 + 60 * 3.5m, (decimal)hourly["PriceCost"]);
        }

        [Fact]
        public void GetQuoteWithSundriesAddsTheExtrasOfClientLocalityAndTypeToTheGivenDistance()
        {
            var a = Api.NewAccount();
            long s1 = Suburb(), s2 = Suburb();
            var sedan = VehicleType(a.PortId, 50, 2);
            var van = VehicleType(a.PortId, 60, 3);
            var locality = Facility(a.PortId);
            Api.Sql("INSERT INTO sundry (description, amount, reffacility) VALUES ('Parking', 12.50, @p0)", locality);
            Api.Sql("INSERT INTO sundry (description, amount, refclient, refvehicletype) VALUES ('Child seat', 8, @p0, @p1)", a.ClientId, van);
            // This sundry belongs to another facility of the same port, so neither quote may carry
            // it. Of the other two, Parking reaches both types through the locality, and Child
            // seat reaches only the van through the client and type.
            Api.Sql("INSERT INTO sundry (description, amount, reffacility) VALUES ('Elsewhere', 99, @p0)", Facility(a.PortId));

            // No distance row exists for s1 and s2, so pricing uses the given TotalDistance of 30
            // km. The requested types are written as ids between tildes.
            var (status, body) = Api.Post("api/GetQuoteWithSundries", new
            {
                BookingApiKey = a.ApiKey, RefClient = a.ClientId, RefPort = a.PortId, LocalityId = locality, TotalDistance = 30,
                RefVehicleTypeRequest = $"~{sedan}~{van}~", BookingPointList = Points(s1, s2)
            }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(2, body.Count());
            // Quotes name their type by code, so the sedan's code is read back from the table to
            // find its quote; the other quote is then the van's.
            var first = body.Single(q => (string)q["VehicleType"] == Api.Sql("SELECT code FROM vehicletype WHERE id = @p0", sedan).ToString());
            Assert.Equal(50 + 2m * 30, (decimal)first["PriceCost"]);
            Assert.Equal(new[] { "Parking" }, first["AdditionalCharges"].Select(c => (string)c["ChargeType"]));
            Assert.Equal("3 bags", (string)first["MaxBaggage"]);
            Assert.Equal("AUD", (string)first["CurrencyCode"]);
            // The suburb ids come from the pickup and drop-off points, even though the list is
            // sent drop-off first.
            Assert.Equal(s1, (long)first["startLocationSuburbId"]);
            Assert.Equal(s2, (long)first["endLocationSuburbId"]);
            var second = body.Single(q => q != first);
            // The van costs 60 + 3 × 30 = 150. Its extras, 12.50 for Parking and 8 for Child seat,
            // total 20.50 and sit beside PriceCost rather than in it.
            Assert.Equal(60 + 3m * 30, (decimal)second["PriceCost"]);
            Assert.Equal(20.50m, second["AdditionalCharges"].Sum(c => (decimal)c["Price"]));
        }

        [Fact]
        public void GetQuoteByLatLngFindsEachPointsSuburbThroughTheGeocoder()
        {
            MapsParameters();
            var a = Api.NewAccount();
            // The stand-in geocoder knows Mascot and Sydney (NSW); the first suburb of that name is taken.
            long Named(string name) => Convert.ToInt64(Api.Sql("SELECT min(s.id) FROM suburb s JOIN state t ON t.id = s.refstate WHERE s.description = @p0 AND t.code = 'NSW'", name) as long? ?? Suburb(name));
            // Named reuses the lowest-id NSW suburb of that name, or makes one when the query
            // yields no number, so both geocoded names resolve to a suburb.
            long mascot = Named("Mascot"), sydney = Named("Sydney");
            // An existing distance between the two suburbs is kept, and the stored value is read
            // back afterwards, so the expected price follows it. With 9 km it is 30 + 2 × 9 = 48.
            Api.Sql("INSERT INTO suburbdistance VALUES (@p0, @p1, 9) ON CONFLICT DO NOTHING", mascot, sydney);
            var km = Api.Id("SELECT distance FROM suburbdistance WHERE fromsuburbid = @p0 AND tosuburbid = @p1", mascot, sydney);
            var sedan = VehicleType(a.PortId, 30, 2);

            // The points carry only coordinates, so the service must find each point's suburb
            // before it can price by suburb distance.
            var (status, body) = Api.Post("api/GetQuoteByLatLng", new
            {
                BookingApiKey = a.ApiKey, RefPort = a.PortId, RefVehicleTypeRequest = sedan.ToString(), LocationBookingPointList = new[]
                {
                    new { RefBookingPointType = 1, Latitude = -33.9291, Longitude = 151.1879 }, new { RefBookingPointType = 2, Latitude = -33.8689, Longitude = 151.2092 }
                }
            }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(30 + 2m * km, (decimal)body.Single()["PriceCost"]);
        }

        [Fact]
        public void TollChargesAsksTheTollServiceForTheTypesGroupOrTaxi()
        {
            MapsParameters();
            var a = Api.NewAccount();
            // The truck type has the toll group "truck" and the plain type has none; the test
            // expects the plain type to be charged at the taxi rate.
            var truck = VehicleType(a.PortId, 1, 1, toll: "truck");
            var plain = VehicleType(a.PortId, 1, 1);
            // Mascot to Sydney passes the Eastern Distributor of the stand-in's data (truck 18.10, taxi 9.05).
            var points = new[] { new { RefBookingPointType = 2, LegNo = 2, Latitude = -33.8688, Longitude = 151.2093 }, new { RefBookingPointType = 1, LegNo = 1, Latitude = -33.929, Longitude = 151.188 } };
            // The points are listed drop-off first with LegNo 2 and pickup with LegNo 1. The reply
            // body is a bare number, not an object.
            var (status, body) = Api.Post("api/TollCharges", new { VehicleTypeId = truck, TollBookingPointList = points }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(18.10m, (decimal)body);
            Assert.Equal(9.05m, (decimal)Api.Post("api/TollCharges", new { VehicleTypeId = plain, TollBookingPointList = points }, a.Token).Body);
        }

        [Fact]
        public void BookingSundryListsTheActiveExtrasOfClientLocalityAndType()
        {
            var a = Api.NewAccount();
            var type = VehicleType(a.PortId, 1, 1);
            var locality = Facility(a.PortId);
            Api.Sql("INSERT INTO sundry (code, description, amount, reffacility) VALUES ('P', 'Parking', 12.50, @p0)", locality);
            Api.Sql("INSERT INTO sundry (code, description, amount, refclient, refvehicletype) VALUES ('W', 'Waiting', 20, @p0, @p1)", a.ClientId, type);
            Api.Sql("INSERT INTO sundry (code, description, amount, refclient, isactive) VALUES ('X', 'Old', 5, @p0, false)", a.ClientId);
            // X is inactive and Y is for another vehicle type, so neither may be listed.
            Api.Sql("INSERT INTO sundry (code, description, amount, refclient, refvehicletype) VALUES ('Y', 'Other type', 5, @p0, @p1)", a.ClientId, VehicleType(a.PortId, 1, 1));

            var (status, body) = Api.Post("api/BookingSundry", new { ClientId = a.ClientId, LocalityId = locality, VehicleTypeId = type }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            // The reply may hold other sundries, so only this test's codes are kept before
            // comparing. The expected order is Parking then Waiting, which makes mine[1] the
            // Waiting charge of 20.
            var mine = body.Where(s => new[] { "P", "W", "X", "Y" }.Contains((string)s["Code"])).ToList();
            Assert.Equal(new[] { "Parking", "Waiting" }, mine.Select(s => (string)s["Description"]));
            Assert.Equal(20m, (decimal)mine[1]["Amount"]);
        }

        [Fact]
        public void FixedParkingChargesGivesTheAgreedChargesKeysOrNull()
        {
            var a = Api.NewAccount();
            var type = VehicleType(a.PortId, 1, 1);
            var locality = Facility(a.PortId);
            // The only agreed charge is for this client, facility and type together.
            Api.Sql("INSERT INTO fixedparkingcharge (refclient, reffacility, refvehicletype, amount) VALUES (@p0, @p1, @p2, 15)", a.ClientId, locality, type);

            var (status, body) = Api.Post("api/FixedParkingCharges", new { ClientId = a.ClientId, LocalityId = locality, VehicleTypeId = type }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { a.ClientId, locality, type }, new[] { (long)body["ClientId"], (long)body["LocalityId"], (long)body["VehicleTypeId"] });
            // A fresh facility has no agreed charge, so the reply is 200 with a JSON null body
            // rather than an error.
            Assert.Equal(JTokenType.Null, Api.Post("api/FixedParkingCharges", new { ClientId = a.ClientId, LocalityId = Facility(a.PortId), VehicleTypeId = type }, a.Token).Body.Type);
        }

        [Fact]
        public void ValidateBookingInvoiceFollowsTheAccountsInvoiceFlag()
        {
            var a = Api.NewAccount();
            JToken Check(string account) => Api.Post("api/ValidateBookingInvoice", new { AccountNumber = account, BookingApiKey = a.ApiKey }, a.Token).Body;
            // A new account starts with invoice bookings not allowed; setting isinvoiceallowed on
            // the client turns the answer to true.
            Assert.False((bool)Check(a.AccountNo)["AllowedToCreateInvoiceBooking"]);
            Api.Sql("UPDATE client SET isinvoiceallowed = true WHERE id = @p0", a.ClientId);
            Assert.True((bool)Check(a.AccountNo)["AllowedToCreateInvoiceBooking"]);
            // An unknown account number is answered as not allowed, with a message naming the
            // number instead of an error status.
            var other = Check("NOSUCH");
            Assert.False((bool)other["AllowedToCreateInvoiceBooking"]);
            Assert.Contains("NOSUCH", (string)other["ValidationMessage"]);
        }

        [Theory]
        [InlineData("api/GetQuote", "Invalid or empty BookingInformation")]
        [InlineData("api/GetQuoteWithSundries", "Invalid or empty BookingInformation")]
        [InlineData("api/GetQuoteByLatLng", "Invalid or empty BookingInformation")]
        [InlineData("api/TollCharges", "Invalid or empty tollChargesModel")]
        [InlineData("api/BookingSundry", "Invalid or empty fixedParkingCharges.")]
        [InlineData("api/FixedParkingCharges", "Invalid or empty fixedParkingCharges.")]
        [InlineData("api/ValidateBookingInvoice", "Invalid or empty validateBookingInvoiceBodyModel")]
        public void ANullBodyIsRefused(string path, string message)
        {
            var a = Api.NewAccount();
            // With a token, a missing body gets a 400 whose message carries the "Invalid Parameter
            // Value: " prefix. Without a token, the same call is refused with 401.
            var (status, body) = Api.Post(path, null, a.Token);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid Parameter Value: " + message, (string)body["message"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post(path, null, null).Status);
        }

        [Fact]
        public void EmptyKeysIdsBelowOneAndUnknownValuesAreRefused()
        {
            var a = Api.NewAccount();
            // Bad posts with the account's token and requires a 400 with the prefixed message.
            void Bad(string path, object body, string message)
            {
                var r = Api.Post(path, body, a.Token);
                Assert.Equal(HttpStatusCode.BadRequest, r.Status);
                Assert.Equal("Invalid Parameter Value: " + message, (string)r.Body["message"]);
            }
            foreach (var path in new[] { "api/GetQuote", "api/GetQuoteWithSundries", "api/GetQuoteByLatLng", "api/ValidateBookingInvoice" })
                Bad(path, new { BookingApiKey = "" }, "Invalid or empty api key");
            foreach (var path in new[] { "api/BookingSundry", "api/FixedParkingCharges" })
            {
                // Each body sets exactly one id to zero and the others to 1, so each message must
                // name that field alone.
                Bad(path, new { ClientId = 0, LocalityId = 1, VehicleTypeId = 1 }, "Invalid or empty ClientId.");
                Bad(path, new { ClientId = 1, LocalityId = 0, VehicleTypeId = 1 }, "Invalid or empty LocalityId.");
                Bad(path, new { ClientId = 1, LocalityId = 1, VehicleTypeId = 0 }, "Invalid or empty VehicleTypeId.");
            }
            Bad("api/TollCharges", new { VehicleTypeId = 1, TollBookingPointList = (object)null }, "Invalid or empty tollBookingPointList");
            Bad("api/TollCharges", new { VehicleTypeId = 0, TollBookingPointList = new object[0] }, "Invalid or empty VehicleTypeId");
            // long.MaxValue passes the zero check but matches no vehicle type, which gives the
            // not-found message instead.
            Bad("api/TollCharges", new { VehicleTypeId = long.MaxValue, TollBookingPointList = new object[0] }, "Vehicle type id not found.");

            // A wrong key reaches the procedure, which refuses it.
            long s1 = Suburb(), s2 = Suburb();
            // The key with "wrong" in front is not empty, so it passes the request checks. The
            // refusal then comes back as a 500 carrying the message, not as a 400.
            var quote = Api.Post("api/GetQuote", new { BookingApiKey = "wrong" + a.ApiKey, RefPort = a.PortId, BookingPointList = Points(s1, s2) }, a.Token);
            Assert.Equal(HttpStatusCode.InternalServerError, quote.Status);
            Assert.Equal("Invalid API key.", (string)quote.Body["message"]);
            // The invoice endpoint returns an error text beside the same message; its status is
            // not asserted.
            var invoice = Api.Post("api/ValidateBookingInvoice", new { AccountNumber = a.AccountNo, BookingApiKey = "wrong" + a.ApiKey }, a.Token);
            Assert.Equal("Could not validate booking invoice", (string)invoice.Body["error"]);
            Assert.Equal("Invalid API key.", (string)invoice.Body["message"]);
        }

        [Fact]
        public void ARouteWithoutDropOffGivesNullAndAnUnknownLegOrPlaceAnError()
        {
            var a = Api.NewAccount();
            long s1 = Suburb(), s2 = Suburb();
            VehicleType(a.PortId, 50, 2);
            // A list holding only a pickup is answered with 200 and a JSON null body rather than
            // an error.
            var noDropOff = Api.Post("api/GetQuote", new { BookingApiKey = a.ApiKey, RefPort = a.PortId, BookingPointList = new[] { new { RefBookingPointType = 1, RefSuburb = s1 } } }, a.Token);
            Assert.Equal(HttpStatusCode.OK, noDropOff.Status);
            Assert.Equal(JTokenType.Null, noDropOff.Body.Type);

            // Two fresh suburbs have no distance row in either direction, so the quote fails with
            // a 500 naming both ids in leg order.
            var noLeg = Api.Post("api/GetQuote", new { BookingApiKey = a.ApiKey, RefPort = a.PortId, BookingPointList = Points(s1, s2) }, a.Token);
            Assert.Equal(HttpStatusCode.InternalServerError, noLeg.Status);
            Assert.Equal($"No travel distance is known from suburb {s1} to suburb {s2}.", (string)noLeg.Body["message"]);

            // The geocoder places this point in St Kilda (VIC), a suburb the tests never make.
            MapsParameters();
            var unknown = Api.Post("api/GetQuoteByLatLng", new
            {
                BookingApiKey = a.ApiKey, RefPort = a.PortId, LocationBookingPointList = new[]
                {
                    new { RefBookingPointType = 1, Latitude = -37.8676, Longitude = 144.9801 }, new { RefBookingPointType = 2, Latitude = -33.8688, Longitude = 151.2093 }
                }
            }, a.Token);
            // A point whose suburb has no row is reported as a 500 with an error and a message
            // naming the place.
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.Status);
            Assert.Equal("Could not get Quote by Lat Lng", (string)unknown.Body["error"]);
            Assert.Equal("No Matching suburbs found St Kilda", (string)unknown.Body["message"]);
        }
    }
}
