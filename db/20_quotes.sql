-- Quotes and charges: the price of a trip per vehicle type (by suburbs or by GPS points, with
-- sundries), the settings the maps helpers read, toll vehicle groups, sundries and fixed parking
-- charges per client/locality/vehicle type, and whether an account may book on invoice.

-- The plain rate of a vehicle type at a port: a base fare plus a rate per km and per extra stop,
-- or, when booked as directed, a rate per hour with a minimum number of hours; a levy on top.
CREATE TABLE quoterate (id bigserial PRIMARY KEY, refport bigint NOT NULL REFERENCES port,
  refvehicletype bigint NOT NULL REFERENCES vehicletype, ratetype text, basefare numeric NOT NULL DEFAULT 0,
  perkm numeric NOT NULL DEFAULT 0, perstop numeric NOT NULL DEFAULT 0, perhour numeric NOT NULL DEFAULT 0,
  minimumhours numeric NOT NULL DEFAULT 0, levy numeric NOT NULL DEFAULT 0, currencycode text,
  UNIQUE (refport, refvehicletype));
-- Extras that can be added to a booking (parking, waiting...); a NULL client, locality (facility)
-- or vehicle type means any.
CREATE TABLE sundry (id bigserial PRIMARY KEY, code text, description text, amount numeric,
  refclient bigint REFERENCES client, reffacility bigint REFERENCES facility, refvehicletype bigint REFERENCES vehicletype,
  isactive boolean NOT NULL DEFAULT true);
-- The fixed parking charge agreed for a client at a locality (facility) for a vehicle type.
CREATE TABLE fixedparkingcharge (id bigserial PRIMARY KEY, refclient bigint NOT NULL REFERENCES client,
  reffacility bigint NOT NULL REFERENCES facility, refvehicletype bigint NOT NULL REFERENCES vehicletype,
  amount numeric NOT NULL, UNIQUE (refclient, reffacility, refvehicletype));

-- The suburb ids of a route "~pickup~vias~drop-off~" in order (empty slots skipped).
CREATE FUNCTION quote_route(p_points text) RETURNS TABLE (ord bigint, suburbid bigint) LANGUAGE sql IMMUTABLE AS $$
  SELECT row_number() OVER (ORDER BY t.n), t.x::bigint
  FROM unnest(string_to_array(trim(both '~' FROM coalesce(p_points, '')), '~')) WITH ORDINALITY AS t(x, n)
  WHERE t.x <> '' $$;

-- The price of the route for each requested vehicle type ("~5~7~"; none = every type of the port)
-- that has a rate at the port. The distance is the given total, or else the sum of the legs'
-- travel distances (suburbdistance, either way round). A route needs a pickup and a drop-off.
CREATE FUNCTION quote_price(p_key text, p_portid bigint, p_vehicletypes text, p_points text, p_noofstops integer,
  p_start timestamp, p_end timestamp, p_totaldistance integer, p_asdirected boolean)
RETURNS TABLE (rateid bigint, vehicletypeid bigint, method text, price numeric, levy numeric, ratetype text, currencycode text)
LANGUAGE plpgsql STABLE AS $$
DECLARE
  v_client bigint := apikey_client(p_key);
  v_port bigint;
  v_types bigint[];
  v_legs integer;
  v_distance numeric := 0;
  v_hours numeric := 0;
  v_leg record;
BEGIN
  SELECT coalesce(p_portid, refport) INTO v_port FROM client WHERE id = v_client;
  SELECT count(*) - 1 INTO v_legs FROM quote_route(p_points);
  IF v_legs < 1 THEN RETURN; END IF;
  v_types := ARRAY(SELECT x::bigint FROM unnest(string_to_array(trim(both '~' FROM coalesce(p_vehicletypes, '')), '~')) x WHERE x <> '');
  IF p_asdirected THEN
    v_hours := round(extract(epoch FROM p_end - p_start) / 3600, 2);
  ELSIF p_totaldistance IS NOT NULL THEN
    v_distance := p_totaldistance;
  ELSE
    FOR v_leg IN SELECT a.suburbid AS fromid, b.suburbid AS toid,
        CASE WHEN a.suburbid = b.suburbid THEN 0 ELSE
          (SELECT d.distance FROM suburbdistance d
           WHERE (d.fromsuburbid, d.tosuburbid) IN ((a.suburbid, b.suburbid), (b.suburbid, a.suburbid))
           ORDER BY d.fromsuburbid = a.suburbid DESC LIMIT 1) END AS distance
      FROM quote_route(p_points) a JOIN quote_route(p_points) b ON b.ord = a.ord + 1 ORDER BY a.ord
    LOOP
      IF v_leg.distance IS NULL THEN
        RAISE EXCEPTION 'No travel distance is known from suburb % to suburb %.', v_leg.fromid, v_leg.toid;
      END IF;
      v_distance := v_distance + v_leg.distance;
    END LOOP;
  END IF;
  RETURN QUERY
    SELECT r.id, r.refvehicletype,
      CASE WHEN p_asdirected THEN 'Hourly' ELSE 'Distance' END,
      round(r.basefare + CASE WHEN p_asdirected THEN r.perhour * greatest(r.minimumhours, v_hours, 0)
        ELSE r.perkm * v_distance + r.perstop * coalesce(p_noofstops, v_legs - 1) END, 2),
      r.levy, r.ratetype, r.currencycode
    FROM quoterate r
    WHERE r.refport = v_port
      AND (CASE WHEN cardinality(v_types) = 0
             THEN EXISTS (SELECT 1 FROM portvehicletype p WHERE p.refport = v_port AND p.refvehicletype = r.refvehicletype)
             ELSE r.refvehicletype = ANY (v_types) END)
    ORDER BY r.refvehicletype;
END $$;

CREATE FUNCTION CustomerAPI_GetQuote_S(P_BookingId bigint DEFAULT NULL, P_ClientId bigint DEFAULT NULL, P_PortId bigint DEFAULT NULL,
  P_VehicleTypeDelimitedIds text DEFAULT NULL, P_BookingDate timestamp DEFAULT NULL, P_BookingPointInfo text DEFAULT NULL,
  P_RefFacilityOfStartPoint bigint DEFAULT NULL, P_NoOfStops integer DEFAULT NULL, P_BookingStartTime timestamp DEFAULT NULL,
  P_BookingEndTime timestamp DEFAULT NULL, P_TotalDistance integer DEFAULT NULL, P_NoOfPax integer DEFAULT NULL,
  P_UserId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL, P_AsDirected boolean DEFAULT NULL,
  P_EstimatedEndTime timestamp DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "RefVehicleType" bigint, "PriceCalculationMethod" text, "PriceCost" numeric,
  "RefChargeStatus" bigint, "Levy" numeric, "RateType" text)
LANGUAGE sql STABLE AS $$
  SELECT q.rateid, q.vehicletypeid, q.method, q.price, NULL::bigint, q.levy, q.ratetype
  FROM quote_price(P_BookingApiKey, P_PortId, P_VehicleTypeDelimitedIds, P_BookingPointInfo, P_NoOfStops,
    coalesce(P_BookingStartTime, P_BookingDate), coalesce(P_EstimatedEndTime, P_BookingEndTime), P_TotalDistance,
    coalesce(P_AsDirected, false)) q $$;

-- One row per quote and sundry that applies to the client, locality and vehicle type (ChargeType
-- NULL when none does); the rows of one quote are consecutive.
CREATE FUNCTION CustomerAPI_GetQuoteWithSundries_S(P_BookingId bigint DEFAULT NULL, P_ClientId bigint DEFAULT NULL,
  P_PortId bigint DEFAULT NULL, P_LocalityId bigint DEFAULT NULL, P_VehicleTypeDelimitedIds text DEFAULT NULL,
  P_BookingDate timestamp DEFAULT NULL, P_BookingPointInfo text DEFAULT NULL, P_RefFacilityOfStartPoint bigint DEFAULT NULL,
  P_NoOfStops integer DEFAULT NULL, P_BookingStartTime timestamp DEFAULT NULL, P_BookingEndTime timestamp DEFAULT NULL,
  P_TotalDistance integer DEFAULT NULL, P_NoOfPax integer DEFAULT NULL, P_UserId bigint DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL, P_AsDirected boolean DEFAULT NULL, P_EstimatedEndTime timestamp DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "RefVehicleType" bigint, "VehicleType" text, "PriceCost" numeric, "Levy" numeric,
  "RateType" text, "MaxBaggage" text, "MaxSpace" text, "CurrencyCode" text, "startLocationSuburbId" bigint,
  "endLocationSuburbId" bigint, "ChargeType" text, "ChargePrice" numeric)
LANGUAGE sql STABLE AS $$
  SELECT q.rateid, q.vehicletypeid, vt.description, q.price, q.levy, q.ratetype, vt.maxbaggage, vt.maxspace, q.currencycode,
    (SELECT suburbid FROM quote_route(P_BookingPointInfo) ORDER BY ord LIMIT 1),
    (SELECT suburbid FROM quote_route(P_BookingPointInfo) ORDER BY ord DESC LIMIT 1),
    s.description, s.amount
  FROM quote_price(P_BookingApiKey, P_PortId, P_VehicleTypeDelimitedIds, P_BookingPointInfo, P_NoOfStops,
    coalesce(P_BookingStartTime, P_BookingDate), coalesce(P_EstimatedEndTime, P_BookingEndTime), P_TotalDistance,
    coalesce(P_AsDirected, false)) q
  JOIN vehicletype vt ON vt.id = q.vehicletypeid
  LEFT JOIN sundry s ON s.isactive
    AND (s.refclient IS NULL OR s.refclient = coalesce(P_ClientId, apikey_client(P_BookingApiKey)))
    AND (s.reffacility IS NULL OR s.reffacility = P_LocalityId)
    AND (s.refvehicletype IS NULL OR s.refvehicletype = q.vehicletypeid)
  ORDER BY q.vehicletypeid, s.id $$;

-- Every setting (the maps helpers' addresses and key, the mail settings...).
CREATE FUNCTION CustomerAPI_Parameters_S() RETURNS TABLE ("Name" text, "Value" text) LANGUAGE sql STABLE AS $$
  SELECT name, value FROM parameters ORDER BY name $$;

-- Suburbs by name and state (code or name), ignoring case; an empty filter matches all.
CREATE FUNCTION CustomerAPI_Suburb_S(P_DescriptionFilter text DEFAULT NULL, P_StateFilter text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Description" text, "PostCode" text, "State" text) LANGUAGE sql STABLE AS $$
  SELECT s.id, s.description, s.postcode, st.code
  FROM suburb s LEFT JOIN state st ON st.id = s.refstate
  WHERE (coalesce(P_DescriptionFilter, '') = '' OR upper(s.description) = upper(P_DescriptionFilter))
    AND (coalesce(P_StateFilter, '') = '' OR upper(st.code) = upper(P_StateFilter) OR upper(st.description) = upper(P_StateFilter))
  ORDER BY s.id $$;

-- Vehicle types with the vehicle group the toll service charges them as.
CREATE FUNCTION CustomerAPI_VehicleTypeForTC_S()
RETURNS TABLE ("Id" bigint, "Description" text, "Code" text, "SeatCapacity" bigint, "TollVehicleType" text)
LANGUAGE sql STABLE AS $$
  SELECT id, description, code, seatcapacity, tollvehicletype FROM vehicletype ORDER BY id $$;

-- The active sundries that apply to a client, locality and vehicle type.
CREATE FUNCTION CustomerAPI_Sundry_S(P_ClientId bigint DEFAULT NULL, P_LocalityId bigint DEFAULT NULL, P_VehicleTypeId bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Code" text, "Description" text, "Amount" numeric, "IsActive" boolean) LANGUAGE sql STABLE AS $$
  SELECT id, code, description, amount, isactive FROM sundry
  WHERE isactive AND (refclient IS NULL OR refclient = P_ClientId) AND (reffacility IS NULL OR reffacility = P_LocalityId)
    AND (refvehicletype IS NULL OR refvehicletype = P_VehicleTypeId)
  ORDER BY id $$;

-- The keys of the fixed parking charge agreed for the client, locality and vehicle type, if any.
CREATE FUNCTION CustomerAPI_FixedParkingCharges_S(P_ClientId bigint DEFAULT NULL, P_LocalityId bigint DEFAULT NULL,
  P_VehicleTypeId bigint DEFAULT NULL)
RETURNS TABLE ("ClientId" bigint, "LocalityId" bigint, "VehicleTypeId" bigint) LANGUAGE sql STABLE AS $$
  SELECT refclient, reffacility, refvehicletype FROM fixedparkingcharge
  WHERE refclient = P_ClientId AND reffacility = P_LocalityId AND refvehicletype = P_VehicleTypeId $$;

-- Whether the account (of the key's client) may book on invoice, and why not.
CREATE FUNCTION BookingAPINew_ValidateBookingInvoice_S(P_AccountNumber text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("P_AllowedToCreateInvoiceBooking" boolean, "P_ValidationMessage" text) LANGUAGE plpgsql STABLE AS $$
DECLARE
  v_client client%ROWTYPE;
BEGIN
  SELECT * INTO v_client FROM client WHERE id = apikey_client(P_BookingApiKey);
  IF P_AccountNumber IS DISTINCT FROM v_client.accountno THEN
    RETURN QUERY SELECT false, format('Account number %s does not belong to this API key.', P_AccountNumber);
  ELSIF NOT v_client.isactive THEN
    RETURN QUERY SELECT false, format('Account %s is not active.', v_client.accountno);
  ELSIF NOT v_client.isinvoiceallowed THEN
    RETURN QUERY SELECT false, format('Account %s may not book on invoice.', v_client.accountno);
  ELSE
    RETURN QUERY SELECT true, format('Account %s may book on invoice.', v_client.accountno);
  END IF;
END $$;
