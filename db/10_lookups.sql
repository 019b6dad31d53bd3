-- Reference lists and lookups that callers use to fill their forms: one function per procedure.
-- The tables below hold lists that 01_schema.sql has no table for; their rows are data.
CREATE TABLE creditcardtype (id bigserial PRIMARY KEY, description text);
CREATE TABLE airline (id bigserial PRIMARY KEY, name text, airlinecode text);
CREATE TABLE subscriptionlevel (id bigserial PRIMARY KEY, description text);
CREATE TABLE messagegroup (id bigserial PRIMARY KEY, code text, description text);
CREATE TABLE pushstatus (id bigserial PRIMARY KEY, code text, description text);
CREATE TABLE pushnotificationstatus (id bigserial PRIMARY KEY, code text, description text);
CREATE TABLE flight (id bigserial PRIMARY KEY, flightno text, instruction text, reffacility bigint REFERENCES facility);
CREATE TABLE bookingnoticehours (id bigserial PRIMARY KEY, refport bigint REFERENCES port, refvehicletype bigint REFERENCES vehicletype,
  isavailable boolean NOT NULL DEFAULT true, newbookinghour integer, modifybookinghour integer);
-- A port's booking restriction or message for one date; the times (time of day only) and the
-- '~'-delimited vehicle type ids narrow it, NULL meaning any.
CREATE TABLE reservationinfo (id bigserial PRIMARY KEY, refport bigint REFERENCES port, date date NOT NULL, message text,
  isbookingrestricted boolean NOT NULL DEFAULT false, starttime time, endtime time, vehicletypeids text);
ALTER TABLE bookingpointtype ADD COLUMN code text;

CREATE FUNCTION BookingAPI_RegionPort_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text, "RefPort" bigint)
LANGUAGE sql STABLE AS $$ SELECT id, description, code, refport FROM regionport ORDER BY id $$;

CREATE FUNCTION BookingAPI_State_S() RETURNS TABLE ("Id" bigint, "Code" text, "Description" text)
LANGUAGE sql STABLE AS $$ SELECT id, code, description FROM state ORDER BY description, id $$;

CREATE FUNCTION BookingAPI_Country_S() RETURNS TABLE ("Id" bigint, "Code" text, "Description" text)
LANGUAGE sql STABLE AS $$ SELECT id, code, description FROM country ORDER BY description, id $$;

CREATE FUNCTION BookingAPI_ContactTitle_S() RETURNS TABLE ("Id" bigint, "Code" text, "Description" text)
LANGUAGE sql STABLE AS $$ SELECT id, code, description FROM contacttitle ORDER BY id $$;

CREATE FUNCTION CustomerAPI_ContactRole_S() RETURNS TABLE ("Id" bigint, "Description" text)
LANGUAGE sql STABLE AS $$ SELECT id, description FROM contactrole ORDER BY id $$;

CREATE FUNCTION BookingAPI_Request_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text)
LANGUAGE sql STABLE AS $$ SELECT id, description, code FROM request ORDER BY id $$;

CREATE FUNCTION BookingAPI_VehicleType_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text, "SeatCapacity" bigint)
LANGUAGE sql STABLE AS $$ SELECT id, description, code, seatcapacity FROM vehicletype ORDER BY id $$;

CREATE FUNCTION CustomerAPI_VehicleTypeByPort_S(P_PortId bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Description" text, "Code" text, "SeatCapacity" bigint) LANGUAGE sql STABLE AS $$
  SELECT v.id, v.description, v.code, v.seatcapacity
  FROM vehicletype v JOIN portvehicletype pv ON pv.refvehicletype = v.id
  WHERE pv.refport = P_PortId ORDER BY v.id $$;

-- Facilities of the port with this description (case ignored); an empty filter means every port.
CREATE FUNCTION BookingAPINew_Facility_S(P_PortDescriptionFilter text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Code" text, "Description" text, "AddressDescription" text, "AddressLine" text, "Instruction" text)
LANGUAGE sql STABLE AS $$
  SELECT f.id, f.code, f.description, f.addressdescription, f.addressline, f.instruction
  FROM facility f LEFT JOIN port p ON p.id = f.refport
  WHERE coalesce(P_PortDescriptionFilter, '') = '' OR upper(p.description) = upper(P_PortDescriptionFilter)
  ORDER BY f.id $$;

CREATE FUNCTION BookingAPINew_Flight_S(P_PortDescriptionFilter text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "FlightNo" text, "Instruction" text, "FacilityId" bigint, "FacilityCode" text, "FacilityDescription" text,
  "AddressDescription" text, "AddressLine" text, "RefSuburb" bigint) LANGUAGE sql STABLE AS $$
  SELECT fl.id, fl.flightno, fl.instruction, f.id, f.code, f.description, f.addressdescription, f.addressline, f.refsuburb
  FROM flight fl LEFT JOIN facility f ON f.id = fl.reffacility LEFT JOIN port p ON p.id = f.refport
  WHERE coalesce(P_PortDescriptionFilter, '') = '' OR upper(p.description) = upper(P_PortDescriptionFilter)
  ORDER BY fl.id $$;

CREATE FUNCTION BookingAPI_Supplier_S(P_PortDescriptionFilter text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Code" text, "Description" text, "VehicleTypeDelimitedIDs" text) LANGUAGE sql STABLE AS $$
  SELECT s.id, s.code, s.description, s.vehicletypedelimitedids
  FROM supplier s LEFT JOIN port p ON p.id = s.refport
  WHERE coalesce(P_PortDescriptionFilter, '') = '' OR upper(p.description) = upper(P_PortDescriptionFilter)
  ORDER BY s.id $$;

CREATE FUNCTION BookingAPI_BookingPointType_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text)
LANGUAGE sql STABLE AS $$ SELECT id, description, code FROM bookingpointtype ORDER BY id $$;

CREATE FUNCTION Api_CreditCardType_S() RETURNS TABLE ("Id" bigint, "Description" text)
LANGUAGE sql STABLE AS $$ SELECT id, description FROM creditcardtype ORDER BY id $$;

-- Notice rules for the port and vehicle type; a filter left out matches any.
CREATE FUNCTION ApiBookingNoticeHours_S(P_RefPort bigint DEFAULT NULL, P_RefVehicleType bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "RefPort" bigint, "RefVehicleType" bigint, "IsAvailable" boolean, "NewBookingHour" integer,
  "ModifyBookingHour" integer, "VehicleType" text, "Port" text) LANGUAGE sql STABLE AS $$
  SELECT n.id, n.refport, n.refvehicletype, n.isavailable, n.newbookinghour, n.modifybookinghour, v.description, p.description
  FROM bookingnoticehours n LEFT JOIN vehicletype v ON v.id = n.refvehicletype LEFT JOIN port p ON p.id = n.refport
  WHERE (P_RefPort IS NULL OR n.refport = P_RefPort) AND (P_RefVehicleType IS NULL OR n.refvehicletype = P_RefVehicleType)
  ORDER BY n.id $$;

CREATE FUNCTION BookingAPI_GetTimeInfoByPort_S(P_PortId bigint DEFAULT NULL)
RETURNS TABLE ("PortId" bigint, "TimeZone" text, "UtcOffSet" text) LANGUAGE sql STABLE AS $$
  SELECT id, timezone, utcoffset FROM port WHERE id = P_PortId $$;

CREATE FUNCTION CustomerAPI_AirlineFull_S() RETURNS TABLE ("Id" bigint, "Name" text, "AirlineCode" text)
LANGUAGE sql STABLE AS $$ SELECT id, name, airlinecode FROM airline ORDER BY name, id $$;

CREATE FUNCTION CustomerAPI_SubscriptionLevelFull_S() RETURNS TABLE ("Id" bigint, "Description" text)
LANGUAGE sql STABLE AS $$ SELECT id, description FROM subscriptionlevel ORDER BY id $$;

CREATE FUNCTION CustomerAPI_MessageGroup_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text)
LANGUAGE sql STABLE AS $$ SELECT id, description, code FROM messagegroup ORDER BY id $$;

CREATE FUNCTION CustomerAPI_PushNotificationPushStatus_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text)
LANGUAGE sql STABLE AS $$ SELECT id, description, code FROM pushstatus ORDER BY id $$;

CREATE FUNCTION CustomerAPI_PushNotificationStatus_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text)
LANGUAGE sql STABLE AS $$ SELECT id, description, code FROM pushnotificationstatus ORDER BY id $$;

-- Suburbs whose name starts with the filter, in the state with this code or description (the
-- caller upper-cases both); an empty filter matches any.
CREATE FUNCTION BookingAPINew_Suburb_S(P_DescriptionFilter text DEFAULT NULL, P_StateFilter text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Description" text, "PostCode" text, "StateDescription" text, "Longitude" double precision,
  "Latitude" double precision) LANGUAGE sql STABLE AS $$
  SELECT s.id, s.description, s.postcode, st.description, s.longitude, s.latitude
  FROM suburb s LEFT JOIN state st ON st.id = s.refstate
  WHERE left(upper(s.description), length(coalesce(P_DescriptionFilter, ''))) = upper(coalesce(P_DescriptionFilter, ''))
    AND (coalesce(P_StateFilter, '') = '' OR upper(P_StateFilter) IN (upper(st.code), upper(st.description)))
  ORDER BY s.description, s.id $$;

CREATE FUNCTION BookingAPI_SuburbByPortId_S(PortId bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Description" text, "PostCode" text, "StateDescription" text) LANGUAGE sql STABLE AS $$
  SELECT s.id, s.description, s.postcode, st.description
  FROM suburb s LEFT JOIN state st ON st.id = s.refstate
  WHERE s.refport = $1 ORDER BY s.description, s.id $$;

-- One row per consecutive pair of the '~'-delimited suburb ids, in travel order, with the distance
-- stored for the pair (either way round); a pair with no stored distance is left out.
CREATE FUNCTION BookingAPINew_GetTravelDistance_S(P_DelimitedSuburbId text DEFAULT NULL)
RETURNS TABLE ("FromSuburbId" bigint, "FromSuburbDescription" text, "ToSuburbId" bigint, "ToSuburbDescription" text, "Distance" integer)
LANGUAGE sql STABLE AS $$
  WITH ids AS (
    SELECT x::bigint AS id, row_number() OVER (ORDER BY n) AS n
    FROM unnest(string_to_array(P_DelimitedSuburbId, '~')) WITH ORDINALITY AS t(x, n) WHERE trim(x) <> ''),
  legs AS (SELECT a.n, a.id AS fromid, b.id AS toid FROM ids a JOIN ids b ON b.n = a.n + 1)
  SELECT l.fromid, sf.description, l.toid, st.description, d.distance
  FROM legs l JOIN suburb sf ON sf.id = l.fromid JOIN suburb st ON st.id = l.toid
  JOIN LATERAL (SELECT distance FROM suburbdistance
                WHERE (fromsuburbid, tosuburbid) IN ((l.fromid, l.toid), (l.toid, l.fromid))
                ORDER BY fromsuburbid = l.fromid DESC LIMIT 1) d ON true
  ORDER BY l.n $$;

-- A voucher by its code; an unknown code raises the text the controller matches.
CREATE FUNCTION CustomerAPI_Discount_S(P_Code text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Code" text, "RefVoucherType" bigint, "VoucherType" text, "VoucherValue" numeric,
  "IsSingleUse" boolean, "ExpiryDate" timestamp) LANGUAGE plpgsql STABLE AS $$
BEGIN
  RETURN QUERY SELECT v.id, v.code, v.refvouchertype, t.description, v.vouchervalue, v.issingleuse, v.expirydate
    FROM voucher v LEFT JOIN vouchertype t ON t.id = v.refvouchertype WHERE v.code = P_Code;
  IF NOT FOUND THEN RAISE EXCEPTION 'Invalid Voucher Code.'; END IF;
END $$;

-- Localities (facilities) whose address line holds the address, in the suburb named by the city,
-- in the state with this code or description; case is ignored and an empty filter matches any.
CREATE FUNCTION CustomerAPI_LocalityByAddress_S(P_State text DEFAULT NULL, P_City text DEFAULT NULL, P_Address text DEFAULT NULL)
RETURNS TABLE ("PortId" bigint, "SuburbId" bigint, "Locality" text, "LocalityId" bigint) LANGUAGE sql STABLE AS $$
  SELECT coalesce(f.refport, s.refport), s.id, f.description, f.id
  FROM facility f LEFT JOIN suburb s ON s.id = f.refsuburb LEFT JOIN state st ON st.id = s.refstate
  WHERE strpos(upper(coalesce(f.addressline, '')), upper(coalesce(P_Address, ''))) > 0
    AND (coalesce(P_City, '') = '' OR upper(s.description) = upper(P_City))
    AND (coalesce(P_State, '') = '' OR upper(P_State) IN (upper(st.code), upper(st.description)))
  ORDER BY f.id $$;

-- The port's restrictions for the message date, else the pickup date, else today: timed slots
-- first, then vehicle-type slots, then the catch-all, as the controller takes the first match.
CREATE FUNCTION CustomerAPI_ReservationInfo_S(P_PortId bigint DEFAULT NULL, P_MessageDate timestamp DEFAULT NULL,
  P_PickupDateTime timestamp DEFAULT NULL, P_VehicleTypeId bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Message" text, "IsBookingRestricted" boolean, "Date" timestamp, "StartTime" timestamp,
  "EndTime" timestamp, "VehicleTypeIds" text) LANGUAGE sql STABLE AS $$
  SELECT r.id, r.message, r.isbookingrestricted, r.date::timestamp, r.date + r.starttime, r.date + r.endtime, r.vehicletypeids
  FROM reservationinfo r
  WHERE r.refport = P_PortId AND r.date = coalesce(P_MessageDate, P_PickupDateTime, localtimestamp)::date
  ORDER BY r.starttime IS NULL, coalesce(r.vehicletypeids, '') = '', r.id $$;

-- The cost centres of the key's client (and of the client id, when one is given).
CREATE FUNCTION CustomerAPI_CostCenter_S(P_ClientId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("CostCenterId" bigint, "Description" text) LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT c.id, c.description FROM costcenter c
    WHERE c.refclient = v_client AND (P_ClientId IS NULL OR c.refclient = P_ClientId) ORDER BY c.description, c.id;
END $$;
