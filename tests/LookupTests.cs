/*
 * Checks the reference lists and lookups that booking forms read. Each test seeds its own rows
 * with raw SQL through Api.Id and Api.Sql, calls the endpoint and picks its rows out of the answer
 * by id, since a list can also hold rows from other tests. The helpers insert states, suburbs and
 * facilities tied to an account's port. PortName reads the port description, which the
 * port-filtered lookups take in place of an id. The last tests cover a null body, empty fields,
 * unknown keys, codes and ids, and a missing token.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    /// <summary>The reference lists and lookups that callers use to fill their forms.</summary>
    public class LookupTests
    {
        /// <summary>
        /// Single throws when the id is missing or listed twice, so calling Item on its own already
        /// asserts that the row appears exactly once.
        /// </summary>
        static JToken Item(JToken list, long id, string idField = "Id") => list.Single(i => (long)i[idField] == id);

        /// <summary>
        /// Every suburb gets postcode 2000 and fixed coordinates in the given state and port; the
        /// suburb tests read the postcode and longitude back.
        /// </summary>
        static long Suburb(string name, long state, long port) =>
            Api.Id("INSERT INTO suburb (description, postcode, refstate, refport, latitude, longitude) VALUES (@p0, '2000', @p1, @p2, -33.5, 151.25) RETURNING id", name, state, port);

        /// <summary>
        /// The description is the code plus " state", which the suburb search expects back as
        /// State.
        /// </summary>
        static long State(string code) => Api.Id("INSERT INTO state (code, description) VALUES (@p0, @p1) RETURNING id", code, code + " state");

        /// <summary>
        /// The facility gets a code from Api.Unique and a description of that code plus "
        /// terminal", since || concatenates in SQL. It also gets instruction "Door 2" and an
        /// optional suburb, and it belongs to the account's port.
        /// </summary>
        static long Facility(Account a, string addressLine, long? suburb = null) =>
            Api.Id("INSERT INTO facility (code, description, addressdescription, addressline, instruction, refsuburb, refport) VALUES (@p0, @p0 || ' terminal', 'Terminal', @p1, 'Door 2', @p2, @p3) RETURNING id",
                Api.Unique("F"), addressLine, suburb, a.PortId);

        /// <summary>
        /// Port-filtered lookups take the port's description rather than its id, so tests read it
        /// from the port row.
        /// </summary>
        static string PortName(Account a) => (string)Api.Sql("SELECT description FROM port WHERE id = @p0", a.PortId);

        [Fact]
        public void ChannelValidationAlwaysAsksForTheKey()
        {
            // Without a token or key the endpoint must answer 400 with its message under api_key.
            var (status, body) = Api.Get("api/ChannelValidation", null);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("API Key is missing", (string)body["api_key"]);
        }

        // Each list answers the rows of its table, with the columns named as the model names them.
        [Theory]
        [InlineData("api/State", "state", "Id", "code:Code,description:Description")]
        [InlineData("api/countries", "country", "Id", "code:Code,description:Description")]
        [InlineData("api/Country", "country", "Id", "code:Code,description:Description")]
        [InlineData("api/ContactTitle", "contacttitle", "Id", "code:Code,description:Description")]
        [InlineData("api/ContactRoles", "contactrole", "Id", "description:Description")]
        [InlineData("api/Request", "request", "Id", "code:Code,description:Description")]
        [InlineData("api/CreditCardType", "creditcardtype", "id", "description:Description")]
        [InlineData("api/Airlines", "airline", "Id", "name:Name,airlinecode:AirlineCode")]
        [InlineData("api/SubscriptionLevel", "subscriptionlevel", "Id", "description:Description")]
        [InlineData("api/MessageGroup", "messagegroup", "Id", "code:Code,description:Description")]
        [InlineData("api/PushStatus", "pushstatus", "Id", "code:Code,description:Description")]
        [InlineData("api/PushNotificationStatus", "pushnotificationstatus", "Id", "code:Code,description:Description")]
        public void ListAnswersTheRowsOfItsTable(string path, string table, string idField, string columns)
        {
            var a = Api.NewAccount();
            // The columns argument holds table:json pairs, so "code:Code,description:Description"
            // splits into [code, Code] and [description, Description].
            var pairs = columns.Split(',').Select(c => c.Split(':')).ToArray();
            // Each value comes from Api.Unique with the JSON name as its argument, so the test can
            // tell its own row's values apart.
            var values = pairs.Select(p => Api.Unique(p[1])).ToArray();
            // For two pairs this builds INSERT INTO table (code, description) VALUES (@p0, @p1)
            // RETURNING id, with the values bound in the same order.
            var id = Api.Id($"INSERT INTO {table} ({string.Join(", ", pairs.Select(p => p[0]))}) VALUES ({string.Join(", ", pairs.Select((p, i) => "@p" + i))}) RETURNING id", values);
            var (status, body) = Api.Get(path, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            // idField is the casing the model uses for its key; creditcardtype answers a lowercase
            // id.
            var item = Item(body, id, idField);
            for (var i = 0; i < pairs.Length; i++) Assert.Equal(values[i], (string)item[pairs[i][1]]);
        }

        [Fact]
        public void RegionPortGivesEachRegionItsPort()
        {
            var a = Api.NewAccount();
            // Region and region port rows are seeded directly, and RefPort must come back as the
            // account's port.
            var region = Api.Id("INSERT INTO region (code, description) VALUES ('R', 'Region') RETURNING id");
            var id = Api.Id("INSERT INTO regionport (refregion, refport, code, description) VALUES (@p0, @p1, 'NTH', 'North shore') RETURNING id", region, a.PortId);
            var item = Item(Api.Get("api/RegionPort", a.Token).Body, id);
            Assert.Equal(a.PortId, (long)item["RefPort"]);
            Assert.Equal("North shore", (string)item["Description"]);
        }

        [Fact]
        public void VehicleTypeListsTypesWithTheirSeats()
        {
            var a = Api.NewAccount();
            var id = Api.Id("INSERT INTO vehicletype (code, description, seatcapacity) VALUES (@p0, 'People mover', 7) RETURNING id", Api.Unique("VT"));
            var item = Item(Api.Get("api/VehicleType", a.Token).Body, id);
            Assert.Equal(7, (long)item["SeatCapacity"]);
            Assert.Equal("People mover", (string)item["Description"]);
        }

        [Fact]
        public void VehicleTypeByPortListsOnlyThePortsTypes()
        {
            var a = Api.NewAccount();
            var types = Enumerable.Range(0, 3).Select(i => Api.Id("INSERT INTO vehicletype (code, description, seatcapacity) VALUES (@p0, @p0, 4) RETURNING id", Api.Unique("VT"))).ToArray();
            // Only the first two of the three types are linked to the port through
            // portvehicletype.
            foreach (var t in types.Take(2)) Api.Sql("INSERT INTO portvehicletype VALUES (@p0, @p1)", a.PortId, t);
            var (status, body) = Api.Get("api/VehicleTypeByPort?portId=" + a.PortId, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            // The answer must be exactly the two linked types, in insertion order, without the
            // unlinked third.
            Assert.Equal(types.Take(2), body.Select(t => (long)t["Id"]));
        }

        [Fact]
        public void BookingPointTypesAreTheSchemasPickupDropOffAndVia()
        {
            var a = Api.NewAccount();
            // Nothing is seeded here, so these three rows must already be in the schema. The
            // answer must be exactly them, in id order.
            var body = Api.Get("api/BookingPointType", a.Token).Body;
            Assert.Equal(new[] { "1 Pickup", "2 Drop-off", "3 Via" }, body.Select(t => t["Id"] + " " + t["Description"]));
        }

        [Fact]
        public void LocalityListsAllOrThePortsFacilities()
        {
            var a = Api.NewAccount();
            var mine = Facility(a, "1 Airport Drive");
            var other = Facility(Api.NewAccount(), "2 Airport Drive");
            // The GET lists every port's facilities, so the other account's facility must be there
            // too.
            var all = Api.Get("api/Locality", a.Token).Body;
            Assert.Equal("1 Airport Drive", (string)Item(all, mine)["AddressLine"]);
            Item(all, other);
            // The port name is sent in lower case and only this port's facility comes back, so the
            // name match ignores case.
            var (status, byPort) = Api.Post("api/Locality", new { Port = PortName(a).ToLower() }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { mine }, byPort.Select(f => (long)f["Id"]));
            Assert.Equal("Door 2", (string)byPort[0]["Instruction"]);
        }

        [Fact]
        public void FlightListsAllOrThePortsFlightsWithTheirFacility()
        {
            var a = Api.NewAccount();
            var suburb = Suburb(Api.Unique("Sub"), State(Api.Unique("S")), a.PortId);
            var facility = Facility(a, "Arrivals Road", suburb);
            var flight = Api.Id("INSERT INTO flight (flightno, instruction, reffacility) VALUES ('QF12', 'Hall B', @p0) RETURNING id", facility);
            // This flight belongs to another account's facility. It must appear in the unfiltered
            // GET and be absent from the port-filtered POST, whose answer holds one item only.
            var other = Api.Id("INSERT INTO flight (flightno, reffacility) VALUES ('VA3', @p0) RETURNING id", Facility(Api.NewAccount(), "x"));
            Item(Api.Get("api/Flight", a.Token).Body, other);
            var byPort = Api.Post("api/Flight", new { Port = PortName(a) }, a.Token).Body;
            var item = byPort.Single();
            Assert.Equal(flight, (long)item["Id"]);
            Assert.Equal(facility, (long)item["FacilityId"]);
            Assert.Equal(suburb, (long)item["RefSuburb"]);
            Assert.Equal("Arrivals Road", (string)item["AddressLine"]);
        }

        [Fact]
        public void SupplierListsSuppliersWithTheirVehicleTypes()
        {
            var a = Api.NewAccount();
            // The ~-delimited vehicle type ids come back as the raw string, without being split.
            var id = Api.Id("INSERT INTO supplier (code, description, vehicletypedelimitedids, refport) VALUES (@p0, 'Cars Ltd', '~1~2~', @p1) RETURNING id", Api.Unique("SU"), a.PortId);
            Assert.Equal("~1~2~", (string)Item(Api.Get("api/Supplier", a.Token).Body, id)["VehicleTypeDelimitedIDs"]);
        }

        [Fact]
        public void BookingNoticeHourGivesThePortAndVehicleTypesRule()
        {
            var a = Api.NewAccount();
            var types = Enumerable.Range(0, 2).Select(i => Api.Id("INSERT INTO vehicletype (code, description) VALUES (@p0, @p0) RETURNING id", Api.Unique("VT"))).ToArray();
            // Rule i gets isavailable only when i is 0 and newbookinghour 2 + i. The second rule
            // therefore has hour 3 and is unavailable, which the single-type query checks.
            var rules = types.Select((t, i) => Api.Id("INSERT INTO bookingnoticehours (refport, refvehicletype, isavailable, newbookinghour, modifybookinghour) VALUES (@p0, @p1, @p2, @p3, 1) RETURNING id", a.PortId, t, i == 0, 2 + i)).ToArray();
            // PortId alone lists both rules in insertion order; adding VehicleTypeId narrows the
            // answer to that type's rule, which also carries the port's description.
            var all = Api.Post("api/BookingNoticeHour", new { PortId = a.PortId }, a.Token).Body;
            Assert.Equal(rules, all.Select(r => (long)r["Id"]));
            var one = Api.Post("api/BookingNoticeHour", new { PortId = a.PortId, VehicleTypeId = types[1] }, a.Token).Body.Single();
            Assert.Equal(3, (int)one["NewBookingHour"]);
            Assert.False((bool)one["IsAvailable"]);
            Assert.Equal(PortName(a), (string)one["Port"]);
        }

        [Fact]
        public void TimeInfoByPortGivesThePortsTimeZone()
        {
            var a = Api.NewAccount();
            // The time zone and UTC offset are written straight into the port row, and the
            // endpoint must answer them unchanged for that port id.
            Api.Sql("UPDATE port SET timezone = 'W. Australia Standard Time', utcoffset = '+08:00' WHERE id = @p0", a.PortId);
            var (status, body) = Api.Post("api/TimeInfoByPort", new { PortId = a.PortId }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(a.PortId, (long)body["PortId"]);
            Assert.Equal("+08:00", (string)body["UtcOffSet"]);
            Assert.Equal("W. Australia Standard Time", (string)body["TimeZone"]);
        }

        [Fact]
        public void SuburbFindsSuburbsByStateAndNameStart()
        {
            var a = Api.NewAccount();
            string code = Api.Unique("S"), name = Api.Unique("Sub");
            long state = State(code), otherState = State(Api.Unique("S"));
            var first = Suburb(name + " North", state, a.PortId);
            var second = Suburb(name + " South", state, a.PortId);
            var elsewhere = Suburb(name + " East", otherState, a.PortId);
            // Two of the three suburbs lie in the searched state. Code and name are sent in lower
            // case, and "name North" and "name South" both match, so the name is matched as a
            // case-blind start of the description.
            var (status, body) = Api.Post("api/Suburb", new { State = code.ToLower(), Suburb = name.ToLower() }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { first, second }, body.Select(s => (long)s["Id"]));
            Assert.Equal(code + " state", (string)body[0]["State"]);
            Assert.Equal(151.25, (double)body[0]["Longitude"]);
            // Without State, the third suburb from the other state is included, and it comes
            // first. This fits ordering by description: East, North, South.
            var anyState = Api.Post("api/Suburb", new { Suburb = name }, a.Token).Body;
            Assert.Equal(new[] { elsewhere, first, second }, anyState.Select(s => (long)s["Id"]));
        }

        [Fact]
        public void SuburbByPortListsThePortsSuburbs()
        {
            var a = Api.NewAccount();
            var state = State(Api.Unique("S"));
            // Alpha and Beta are the only suburbs of the fresh port, so the answer must be exactly
            // them, in that order, with Suburb and PostCode from the seeded rows.
            var ids = new[] { "Alpha", "Beta" }.Select(n => Suburb(n, state, a.PortId)).ToArray();
            var body = Api.Post("api/SuburbByPort", new { PortId = a.PortId }, a.Token).Body;
            Assert.Equal(ids, body.Select(s => (long)s["Id"]));
            Assert.Equal("Beta", (string)body[1]["Suburb"]);
            Assert.Equal("2000", (string)body[1]["PostCode"]);
        }

        [Fact]
        public void SuburbDistanceSumsTheLegsInTravelOrder()
        {
            var a = Api.NewAccount();
            var state = State(Api.Unique("S"));
            var s = new[] { "Start", "Middle", "End" }.Select(n => Suburb(n, state, a.PortId)).ToArray();
            // The two rows pair Start with Middle at distance 5 and End with Middle at 7; the
            // second row is written with End before Middle.
            Api.Sql("INSERT INTO suburbdistance VALUES (@p0, @p1, 5), (@p2, @p1, 7)", s[0], s[1], s[2]);
            // The route passes Start, Middle and End, so its legs are Start to Middle and Middle
            // to End, giving a total of 5 + 7 = 12.
            var (status, body) = Api.Post("api/SuburbDistance", new { DelimitedSuburbId = $"~{s[0]}~{s[1]}~{s[2]}~" }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { 5, 7 }, body["travelDistanceList"].Select(l => (int)l["Distance"]));
            // The second leg starts at Middle in travel order, even though its stored row lists
            // End first.
            Assert.Equal(s[1], (long)body["travelDistanceList"][1]["FromSuburbId"]);
            Assert.Equal(12, (int)body["TotalDistance"]);
            Assert.Equal("Start", (string)body["StartSuburb"]);
            Assert.Equal("End", (string)body["EndSuburb"]);
        }

        [Fact]
        public void DiscountGivesTheVoucherOfTheCode()
        {
            var code = Api.Unique("V");
            var type = Api.Id("INSERT INTO vouchertype (description) VALUES ('Percent') RETURNING id");
            var id = Api.Id("INSERT INTO voucher (code, refvouchertype, vouchervalue, issingleuse, expirydate) VALUES (@p0, @p1, 12.5, true, '2031-06-30') RETURNING id", code, type);
            // No token is sent, and the voucher lookup still answers OK.
            var (status, body) = Api.Get("api/Discount?DiscountCode=" + code, null);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(id, (long)body["Id"]);
            Assert.Equal("Percent", (string)body["VoucherType"]);
            Assert.Equal(12.5m, (decimal)body["VoucherValue"]);
            Assert.True((bool)body["IsSingleUse"]);
            Assert.Equal(new DateTime(2031, 6, 30), (DateTime)body["ExpiryDate"]);
        }

        [Fact]
        public void GetLocalityByAddressFindsTheFacilityWithItsSuburbAndPort()
        {
            var a = Api.NewAccount();
            string code = Api.Unique("S"), street = Api.Unique("Street");
            var suburb = Suburb(Api.Unique("Sub"), State(code), a.PortId);
            var facility = Facility(a, "10 " + street + " Road", suburb);
            // A second facility has the same address line but lies in a suburb of another state,
            // so only City and State can tell the two apart.
            Facility(a, "10 " + street + " Road", Suburb(Api.Unique("Sub"), State(Api.Unique("S")), a.PortId));
            var city = (string)Api.Sql("SELECT description FROM suburb WHERE id = @p0", suburb);
            // The address is sent as a street fragment in upper case, so it must match inside the
            // line regardless of case.
            var (status, body) = Api.Post("api/GetLocalityByAddress", new { Address = street.ToUpper(), City = city, State = code }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            var item = body.Single();
            Assert.Equal(facility, (long)item["LocalityId"]);
            Assert.Equal(suburb, (long)item["SuburbId"]);
            Assert.Equal(a.PortId, (long)item["PortId"]);
            Assert.EndsWith(" terminal", (string)item["Locality"]);
        }

        [Fact]
        public void GetReservationInfoTakesTheFirstSlotThatMatches()
        {
            var a = Api.NewAccount();
            var vt = Api.Id("INSERT INTO vehicletype (code) VALUES ('VT') RETURNING id");
            const string insert = "INSERT INTO reservationinfo (refport, date, message, isbookingrestricted, starttime, endtime, vehicletypeids) VALUES (@p0, '2031-03-04', @p1, @p2, @p3::time, @p4::time, @p5) RETURNING id";
            // A restricted slot for this port, day and one vehicle type between 06:00 and 10:00,
            // with that type in the ~-delimited list.
            var slot = Api.Id(insert, a.PortId, "Closed mornings", true, "06:00", "10:00", $"~{vt}~");
            // A second row for the same port and day with no times and no vehicle types, which the
            // later picks fall back to.
            var all = Api.Id(insert, a.PortId, "Open", false, null, null, null);
            // Posts a pickup at half past the given hour on the seeded day and returns the Id of
            // the matching row.
            long? Pick(int hour, long type) => (long?)Api.Post("api/GetReservationInfo", new { PortId = a.PortId, PickupDateTime = new DateTime(2031, 3, 4, hour, 30, 0), VehicleTypeId = type }, a.Token).Body["Id"];
            Assert.Equal(slot, Pick(7, vt));
            Assert.Equal(all, Pick(11, vt));
            // At 07:30 with a type missing from the slot's list, the restricted row does not match
            // and the open one does; 11:30 with the listed type misses it by time.
            Assert.Equal(all, Pick(7, vt + 1));
            var body = Api.Post("api/GetReservationInfo", new { PortId = a.PortId, PickupDateTime = new DateTime(2031, 3, 4, 7, 30, 0), VehicleTypeId = vt }, a.Token).Body;
            Assert.True((bool)body["IsBookingRestricted"]);
            Assert.Equal("Closed mornings", (string)body["Message"]);
        }

        [Fact]
        public void CostCenterListsTheKeysClientsCostCentres()
        {
            var a = Api.NewAccount();
            var other = Api.NewAccount();
            // Two cost centres for this account's client and one for another client.
            var ids = new[] { "Marketing", "Finance" }.Select(d => Api.Id("INSERT INTO costcenter (refclient, description) VALUES (@p0, @p1) RETURNING id", a.ClientId, d)).ToArray();
            Api.Sql("INSERT INTO costcenter (refclient, description) VALUES (@p0, 'Other')", other.ClientId);
            var (status, body) = Api.Post("api/CostCenter", new { ClientId = a.ClientId, BookingApiKey = a.ApiKey }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            // Only this client's centres come back, with Finance before Marketing although it was
            // inserted second, which fits ordering by description.
            Assert.Equal(new[] { ids[1], ids[0] }, body.Select(c => (long)c["CostCenterId"]));
            Assert.Equal("Finance", (string)body[0]["Description"]);
        }

        // A null body: refused where the controller checks it, otherwise it fails in the provider.
        [Theory]
        [InlineData("api/TimeInfoByPort", 400, "Invalid Parameter Value: Invalid or empty saveBookingModel")]
        [InlineData("api/SuburbDistance", 400, "Invalid Parameter Value: Invalid or empty suburbDistanceBodyModel")]
        [InlineData("api/GetLocalityByAddress", 400, "Invalid Parameter Value: Invalid or empty LocalityByAddressBody")]
        [InlineData("api/GetReservationInfo", 400, "Invalid Parameter Value: Invalid or empty reservationInfo")]
        [InlineData("api/CostCenter", 400, "Invalid Parameter Value: Invalid or empty costCenterBodyModel")]
        [InlineData("api/BookingNoticeHour", 500, "Could not get Booking Notice Hours")]
        [InlineData("api/SuburbByPort", 500, "Could not get suburbs")]
        [InlineData("api/Suburb", 500, "exception")]
        public void NullBodyGetsTheControllersAnswer(string path, int status, string text)
        {
            var a = Api.NewAccount();
            var (code, body) = Api.Post(path, null, a.Token);
            Assert.Equal(status, (int)code);
            // A 400 answer carries the text under message, and a 500 answer under error.
            Assert.Equal(text, (string)body[status == 400 ? "message" : "error"]);
        }

        [Fact]
        public void EmptyFieldsAreRefused()
        {
            var a = Api.NewAccount();
            // Each body leaves out one field and sets the others to empty strings. The message
            // always names the missing one, so empty strings pass these checks and only a null
            // field is refused.
            Assert.Equal("Invalid Parameter Value: Invalid or empty Address", (string)Api.Post("api/GetLocalityByAddress", new { City = "", State = "" }, a.Token).Body["message"]);
            Assert.Equal("Invalid Parameter Value: Invalid or empty City", (string)Api.Post("api/GetLocalityByAddress", new { Address = "", State = "" }, a.Token).Body["message"]);
            Assert.Equal("Invalid Parameter Value: Invalid or empty State", (string)Api.Post("api/GetLocalityByAddress", new { Address = "", City = "" }, a.Token).Body["message"]);
            // Without PortId the reservation lookup is refused for its port, although
            // VehicleTypeId is given.
            Assert.Equal("Invalid Parameter Value: Invalid or empty Port", (string)Api.Post("api/GetReservationInfo", new { VehicleTypeId = 1 }, a.Token).Body["message"]);
            // An empty key is refused with 400 before any lookup is made.
            var (status, body) = Api.Post("api/CostCenter", new { ClientId = a.ClientId, BookingApiKey = "" }, a.Token);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid Parameter Value: Invalid or empty api key", (string)body["message"]);
        }

        [Fact]
        public void UnknownKeysCodesAndIdsGetTheControllersAnswer()
        {
            var a = Api.NewAccount();
            // A key that matches no client gives 500 with the text under cause.
            var (status, body) = Api.Post("api/CostCenter", new { ClientId = a.ClientId, BookingApiKey = a.ApiKey + "x" }, a.Token);
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("Invalid API Key.", (string)body["cause"]);
            (status, body) = Api.Get("api/Discount?DiscountCode=" + Api.Unique("none"), null);
            // An unknown voucher code gives 500 with the text under Message.
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("Invalid Voucher Code.", (string)body["Message"]);
            (status, body) = Api.Post("api/TimeInfoByPort", new { PortId = a.PortId + 1000000 }, a.Token);
            // An id far above the account's port id finds no port row, and the answer is OK with a
            // JSON null body rather than an error.
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(JTokenType.Null, body.Type);
            // Port 0 gives an empty list rather than an error.
            Assert.Empty(Api.Get("api/VehicleTypeByPort?portId=0", a.Token).Body);
            (status, body) = Api.Post("api/SuburbDistance", new { DelimitedSuburbId = "~1~x~" }, a.Token);
            // An id in the delimited list that is not a number makes the distance lookup fail.
            Assert.Equal("Could not get suburb distances", (string)body["error"]);
        }

        [Fact]
        public void ListsNeedATokenButAirlinesDoNot()
        {
            // State and Suburb refuse a request without a token, while Airlines answers one.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Get("api/State", null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Suburb", new { Suburb = "A" }, null).Status);
            Assert.Equal(HttpStatusCode.OK, Api.Get("api/Airlines", null).Status);
        }
    }
}
