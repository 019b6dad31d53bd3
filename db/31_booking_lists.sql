-- Finding bookings (each list returns bookingview rows; the program then loads every booking's
-- client, discount, points, passengers, requests and sundries with the child procedures of
-- 30_bookings.sql), proxy numbers and trip feedback. The key's client bounds every list that is
-- sent a key; an unknown key raises "Invalid API key.".

-- The masked phone number that connects a passenger with the driver of a booking.
CREATE TABLE IF NOT EXISTS proxynumber (refbooking bigint PRIMARY KEY REFERENCES booking, proxynumber text, sessionid text,
  isproxynumberactive boolean NOT NULL DEFAULT false, refuser text, modified timestamp NOT NULL DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS tripfeedback (refbooking bigint PRIMARY KEY REFERENCES booking, feedback text, rating bigint NOT NULL DEFAULT 0,
  refuser text, modified timestamp NOT NULL DEFAULT localtimestamp);

-- A contact's bookings from one day to another (both days included).
CREATE FUNCTION CustomerAPI_BookingByDate_S(P_FromDate timestamp DEFAULT NULL, P_ToDate timestamp DEFAULT NULL,
  P_ContactId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL) RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND (P_ContactId IS NULL OR b.refcontact = P_ContactId)
    AND b.bookingdate >= P_FromDate::date AND b.bookingdate < P_ToDate::date + 1
  ORDER BY b.bookingdate, b.id;
END $$;

-- A client's bookings by booking number, else by reference number, else from one day to another.
CREATE FUNCTION BookingApi_ClientBookingByDate_S(P_FromDate timestamp DEFAULT NULL, P_ToDate timestamp DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_BookingNumber text DEFAULT NULL,
  P_ReferenceNumber text DEFAULT NULL) RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND (coalesce(P_RefClient, 0) = 0 OR b.refclient = P_RefClient)
    AND CASE WHEN coalesce(P_BookingNumber, '') <> '' THEN b.bookingnumber = P_BookingNumber
             WHEN coalesce(P_ReferenceNumber, '') <> '' THEN P_ReferenceNumber IN (b.referencebookingnumber, b.clientreferenceno, b.clientreferenceno2)
             ELSE b.bookingdate >= P_FromDate::date AND b.bookingdate < P_ToDate::date + 1 END
  ORDER BY b.bookingdate, b.id;
END $$;

-- A contact's bookings from today on ('Future'), before today ('Past') or all, one page of P_NoOfBookings.
CREATE FUNCTION CustomerAPI_GetFuturePastBookings_S(P_BookingDates text DEFAULT NULL, P_ContactId bigint DEFAULT NULL,
  P_NoOfBookings integer DEFAULT NULL, P_Page integer DEFAULT NULL, P_bookingApiKey text DEFAULT NULL)
RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_bookingApiKey); v_when text := upper(trim(P_BookingDates));
  v_size integer := CASE WHEN P_NoOfBookings > 0 THEN P_NoOfBookings END;
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND (P_ContactId IS NULL OR b.refcontact = P_ContactId)
    AND CASE v_when WHEN 'FUTURE' THEN b.bookingdate >= current_date WHEN 'PAST' THEN b.bookingdate < current_date ELSE true END
  ORDER BY CASE WHEN v_when = 'PAST' THEN current_date - b.bookingdate::date ELSE b.bookingdate::date - current_date END, b.id
  LIMIT v_size OFFSET (greatest(P_Page, 1) - 1) * coalesce(v_size, 0);
END $$;

-- A contact's bookings for other people: a passenger matches every name, phone and e-mail given; one page.
CREATE FUNCTION CustomerAPI_OtherBookings_S(P_BookingDates text DEFAULT NULL, P_ContactId bigint DEFAULT NULL,
  P_NoOfBookings integer DEFAULT NULL, P_Page integer DEFAULT NULL, P_BookingApiKey text DEFAULT NULL,
  P_Firstname text DEFAULT NULL, P_Surname text DEFAULT NULL, P_PhoneNumber text DEFAULT NULL, P_Email text DEFAULT NULL)
RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey); v_when text := upper(trim(P_BookingDates));
  v_size integer := CASE WHEN P_NoOfBookings > 0 THEN P_NoOfBookings END;
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND (P_ContactId IS NULL OR b.refcontact = P_ContactId)
    AND CASE v_when WHEN 'FUTURE' THEN b.bookingdate >= current_date WHEN 'PAST' THEN b.bookingdate < current_date ELSE true END
    AND EXISTS (SELECT 1 FROM bookingpassenger bp JOIN passenger p ON p.id = bp.refpassenger
      LEFT JOIN contact c ON c.id = b.refcontact
      WHERE bp.refbooking = b.id
        AND NOT (upper(p.firstname) IS NOT DISTINCT FROM upper(c.firstname) AND upper(p.lastname) IS NOT DISTINCT FROM upper(c.lastname))
        AND (coalesce(P_Firstname, '') = '' OR upper(p.firstname) LIKE upper(P_Firstname) || '%')
        AND (coalesce(P_Surname, '') = '' OR upper(p.lastname) LIKE upper(P_Surname) || '%')
        AND (coalesce(P_PhoneNumber, '') = '' OR p.phoneno = P_PhoneNumber)
        AND (coalesce(P_Email, '') = '' OR lower(p.email) = lower(P_Email)))
  ORDER BY b.bookingdate DESC, b.id DESC
  LIMIT v_size OFFSET (greatest(P_Page, 1) - 1) * coalesce(v_size, 0);
END $$;

-- A client's bookings in the listed statuses ("2~5~"; an empty list means every status).
CREATE FUNCTION CustomerAPI_BookingsByClient_S(P_ClientId bigint DEFAULT NULL, P_BookingStatusIds text DEFAULT NULL,
  P_bookingApiKey text DEFAULT NULL) RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_bookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND b.refclient = P_ClientId
    AND (NOT EXISTS (SELECT booking_idlist(P_BookingStatusIds)) OR b.refbookingstatus IN (SELECT booking_idlist(P_BookingStatusIds)))
  ORDER BY b.bookingdate, b.id;
END $$;

CREATE FUNCTION CustomerAPI_BookingsByBookingIds_S(P_BookingIds text DEFAULT NULL, P_bookingApiKey text DEFAULT NULL)
RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_bookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND b.id IN (SELECT booking_idlist(P_BookingIds)) ORDER BY b.id;
END $$;

-- A client's bookings on one day.
CREATE FUNCTION CustomerAPI_BookingsByClientId_S(P_ClientId bigint DEFAULT NULL, P_BookingDate timestamp DEFAULT NULL,
  P_bookingApiKey text DEFAULT NULL) RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_bookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND b.refclient = P_ClientId
    AND (P_BookingDate IS NULL OR b.bookingdate::date = P_BookingDate::date)
  ORDER BY b.bookingdate, b.id;
END $$;

-- Every booking at a port from one day to another (no key is sent).
CREATE FUNCTION CustomerAPI_BookingsByPort_S(P_PortId bigint DEFAULT NULL, P_FromDate timestamp DEFAULT NULL,
  P_ToDate timestamp DEFAULT NULL) RETURNS SETOF bookingview LANGUAGE sql STABLE AS $$
  SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refport = P_PortId AND b.bookingdate >= P_FromDate::date AND b.bookingdate < P_ToDate::date + 1
  ORDER BY b.bookingdate, b.id $$;

-- One day's bookings with a point on that flight (of that point type when P_AddressType names one),
-- a passenger of that surname and a passenger of that crew id (member code); empty filters match all.
CREATE FUNCTION CustomerAPI_AirlineBookings_S(P_Date timestamp DEFAULT NULL, P_AddressType text DEFAULT NULL,
  P_FlightNumber text DEFAULT NULL, P_Surname text DEFAULT NULL, P_CrewId text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id"
  WHERE b.refclient = v_client AND b.bookingdate::date = P_Date::date
    AND (coalesce(P_FlightNumber, '') = '' OR EXISTS (SELECT 1 FROM bookingpoint p JOIN bookingpointtype t ON t.id = p.refbookingpointtype
      WHERE p.refbooking = b.id AND upper(p.flightno) = upper(P_FlightNumber)
        AND (coalesce(P_AddressType, '') = '' OR t.description ILIKE P_AddressType || '%')))
    AND (coalesce(P_Surname, '') = '' OR EXISTS (SELECT 1 FROM bookingpassenger bp JOIN passenger p ON p.id = bp.refpassenger
      WHERE bp.refbooking = b.id AND upper(p.lastname) = upper(P_Surname)))
    AND (coalesce(P_CrewId, '') = '' OR EXISTS (SELECT 1 FROM bookingpassenger bp JOIN passenger p ON p.id = bp.refpassenger
      WHERE bp.refbooking = b.id AND p.code = P_CrewId))
  ORDER BY b.id;
END $$;

-- The key's bookings at a port dispatched to the vehicle of that code (not cancelled).
CREATE FUNCTION CustomerAPI_DispatchedBookingsByVehicleCode_S(P_PortId bigint DEFAULT NULL, P_VehicleCode text DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL) RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN booking b ON b.id = v."Id" JOIN vehicle ve ON ve.id = b.refvehicle
  WHERE b.refclient = v_client AND b.refport = P_PortId AND ve.code = P_VehicleCode AND b.refbookingstatus IS DISTINCT FROM 12
  ORDER BY b.bookingdate, b.id;
END $$;

-- The key's booking that holds an active proxy number.
CREATE FUNCTION CustomerAPI_BookingByProxyNumber_S(P_ProxyNumber text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT v.* FROM bookingview v JOIN proxynumber p ON p.refbooking = v."Id"
  WHERE v."RefClient" = v_client AND p.proxynumber = P_ProxyNumber AND p.isproxynumberactive
  ORDER BY p.modified DESC LIMIT 1;
END $$;

CREATE FUNCTION CustomerAPI_ProxyNumber_S(P_BookingId bigint DEFAULT NULL)
RETURNS TABLE ("BookingId" bigint, "ProxyNumber" text, "SessionId" text, "IsProxyNumberActive" boolean) LANGUAGE sql STABLE AS $$
  SELECT refbooking, proxynumber, sessionid, isproxynumberactive FROM proxynumber WHERE refbooking = P_BookingId $$;

-- Sets a booking's proxy number; an unknown booking gives the foreign-key text the controller matches.
CREATE FUNCTION CustomerAPI_ProxyNumber_U(P_BookingId bigint DEFAULT NULL, P_ProxyNumber text DEFAULT NULL,
  P_SessionId text DEFAULT NULL, P_IsProxyNumberActive boolean DEFAULT NULL, P_RefUser text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM booking WHERE id = P_BookingId) THEN
    RAISE EXCEPTION 'The INSERT statement conflicted with the FOREIGN KEY constraint "FK_ProxyNumber_Booking".';
  END IF;
  INSERT INTO proxynumber (refbooking, proxynumber, sessionid, isproxynumberactive, refuser)
  VALUES (P_BookingId, P_ProxyNumber, P_SessionId, coalesce(P_IsProxyNumberActive, false), P_RefUser)
  ON CONFLICT (refbooking) DO UPDATE SET proxynumber = EXCLUDED.proxynumber, sessionid = EXCLUDED.sessionid,
    isproxynumberactive = EXCLUDED.isproxynumberactive, refuser = EXCLUDED.refuser, modified = localtimestamp;
END $$;

CREATE FUNCTION CustomerAPI_ActiveProxyNumber_S()
RETURNS TABLE ("BookingId" bigint, "BookingStatus" bigint, "ProxyNumber" text, "SessionId" text) LANGUAGE sql STABLE AS $$
  SELECT p.refbooking, b.refbookingstatus, p.proxynumber, p.sessionid
  FROM proxynumber p JOIN booking b ON b.id = p.refbooking WHERE p.isproxynumberactive ORDER BY p.refbooking $$;

CREATE FUNCTION CustomerAPI_TripFeedback_S(P_BookingId bigint DEFAULT NULL)
RETURNS TABLE ("BookingId" bigint, "Feedback" text, "Rating" bigint) LANGUAGE sql STABLE AS $$
  SELECT refbooking, feedback, rating FROM tripfeedback WHERE refbooking = P_BookingId $$;

CREATE FUNCTION CustomerAPI_TripFeedback_IU(P_BookingId bigint DEFAULT NULL, P_Feedback text DEFAULT NULL,
  P_Rating bigint DEFAULT NULL, P_RefUser text DEFAULT NULL) RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  INSERT INTO tripfeedback (refbooking, feedback, rating, refuser) VALUES (P_BookingId, P_Feedback, coalesce(P_Rating, 0), P_RefUser)
  ON CONFLICT (refbooking) DO UPDATE SET feedback = EXCLUDED.feedback, rating = EXCLUDED.rating, refuser = EXCLUDED.refuser,
    modified = localtimestamp
  RETURNING refbooking $$;
