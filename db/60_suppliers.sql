-- Suppliers: the jobs offloaded to a supplier, its confirmation, the export of bookings and
-- cancellations to supplier systems since a sync time, their acknowledgement, and the import of
-- completed-job prices and extras.

-- What a supplier writes back onto a booking, and when the booking was last exported.
ALTER TABLE booking ADD COLUMN IF NOT EXISTS supplierconfirmationno text;
ALTER TABLE booking ADD COLUMN IF NOT EXISTS supplierviewed boolean NOT NULL DEFAULT false;
ALTER TABLE booking ADD COLUMN IF NOT EXISTS pricecomputed numeric;
ALTER TABLE booking ADD COLUMN IF NOT EXISTS datecompleted timestamp;
ALTER TABLE booking ADD COLUMN IF NOT EXISTS exporteddate timestamp;

-- Extra charges a supplier reports on a completed job.
CREATE TABLE importedsundry (id bigserial PRIMARY KEY, refbooking bigint NOT NULL REFERENCES booking, code text,
  description text, amount numeric NOT NULL DEFAULT 0, refuser bigint, modified timestamp NOT NULL DEFAULT localtimestamp);

-- The ids in a list such as '1,2' or '~1~2~'; NULL when it holds none (no filter).
CREATE FUNCTION supplier_idlist(p_list text) RETURNS bigint[] LANGUAGE sql IMMUTABLE AS $$
  SELECT array_agg(m[1]::bigint) FROM regexp_matches(coalesce(p_list, ''), '[0-9]+', 'g') m $$;

-- The pickup time of a booking: its pickup point's ETA, else its booking date.
CREATE FUNCTION supplier_pickuptime(p_booking bigint) RETURNS timestamp LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT bp.eta FROM bookingpoint bp WHERE bp.refbooking = b.id AND bp.isactive
                     AND bp.refbookingpointtype = 1 ORDER BY bp.id LIMIT 1), b.bookingdate, b.created)
  FROM booking b WHERE b.id = p_booking $$;

-- The supplier's active jobs (optionally at one port), with account and status text.
CREATE FUNCTION BookingApiNew_SupplierBooking_S(P_Code text DEFAULT NULL, P_SupplierPort bigint DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("BookingId" bigint, "BookingNumber" text, "VehicleTypeDescription" text, "NoOfPax" integer,
  "BookingDate" timestamp, "NoOfBags" integer, "ChauffeurInstructions" text, "ClientReferenceNo" text, "NoOfLegs" integer,
  "PickupTime" timestamp, "AccountName" text, "AccountNumber" text, "BookingStatusDescription" text)
LANGUAGE sql STABLE AS $$
  SELECT b.id, b.bookingnumber, vt.description, b.noofpax, coalesce(b.bookingdate, b.created), b.noofbags,
         b.chauffeurinstructions, b.clientreferenceno, b.nooflegs, supplier_pickuptime(b.id), c.description,
         coalesce(c.accountno, b.accountno), bs.description
  FROM booking b
  JOIN supplier s ON s.id = b.refsupplier
  LEFT JOIN vehicletype vt ON vt.id = b.refvehicletyperequest
  LEFT JOIN client c ON c.id = b.refclient
  LEFT JOIN bookingstatus bs ON bs.id = b.refbookingstatus
  WHERE upper(s.code) = upper(P_Code) AND (P_SupplierPort IS NULL OR b.refport = P_SupplierPort)
    AND b.isactive AND NOT b.isquote AND coalesce(b.refbookingstatus, 0) <> 12
  ORDER BY supplier_pickuptime(b.id), b.id $$;

CREATE FUNCTION BookingAPI_SupplierBookingPoint_S(P_BookingId bigint DEFAULT NULL)
RETURNS TABLE ("BookingPointId" bigint, "BookingId" bigint, "AddressLine" text, "FlightNo" text, "LegNo" integer,
  "SuburbDescription" text, "StateCode" text, "SuburbPostcode" text)
LANGUAGE sql STABLE AS $$
  SELECT bp.id, bp.refbooking, bp.addressline, bp.flightno, bp.legno, coalesce(su.description, bp.suburbname),
         st.code, su.postcode
  FROM bookingpoint bp
  LEFT JOIN suburb su ON su.id = bp.refsuburb
  LEFT JOIN state st ON st.id = su.refstate
  WHERE bp.refbooking = P_BookingId AND bp.isactive
  ORDER BY CASE bp.refbookingpointtype WHEN 1 THEN 0 WHEN 3 THEN 1 ELSE 2 END, bp.legno, bp.id $$;

CREATE FUNCTION BookingAPI_SupplierBookingPassenger_S(P_RefBooking bigint DEFAULT NULL)
RETURNS TABLE ("BookingPassengerId" bigint, "BookingId" bigint, "FirstName" text, "LastName" text, "PhoneNumber" text)
LANGUAGE sql STABLE AS $$
  SELECT bpx.id, bpx.refbooking, p.firstname, p.lastname, p.phoneno
  FROM bookingpassenger bpx JOIN passenger p ON p.id = bpx.refpassenger
  WHERE bpx.refbooking = P_RefBooking ORDER BY bpx.id $$;

CREATE FUNCTION BookingAPI_SupplierBookingRequest_S(P_RefBooking bigint DEFAULT NULL)
RETURNS TABLE ("BookingRequestId" bigint, "BookingId" bigint, "RequestDescription" text)
LANGUAGE sql STABLE AS $$
  SELECT br.id, br.refbooking, r.description
  FROM bookingrequest br JOIN request r ON r.id = br.refrequest
  WHERE br.refbooking = P_RefBooking ORDER BY br.id $$;

-- The supplier confirms a job: its confirmation number, offload cost, driver and car (a value not
-- sent keeps the stored one) and whether it has seen the job.
CREATE FUNCTION BookingAPI_SupplierBooking_U(P_BookingNumber text DEFAULT NULL, P_ConfirmationNumber text DEFAULT NULL,
  P_OffloadCost numeric DEFAULT NULL, P_DriverName text DEFAULT NULL, P_DriverMobileNumber text DEFAULT NULL,
  P_RegoNumber text DEFAULT NULL, P_RefUser bigint DEFAULT NULL, P_IsViewed boolean DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  UPDATE booking SET supplierconfirmationno = coalesce(P_ConfirmationNumber, supplierconfirmationno),
         costoffload = coalesce(P_OffloadCost, costoffload),
         offloadchauffername = coalesce(P_DriverName, offloadchauffername),
         offloadmobilenumber = coalesce(P_DriverMobileNumber, offloadmobilenumber),
         offloadregonumber = coalesce(P_RegoNumber, offloadregonumber),
         supplierviewed = coalesce(P_IsViewed, supplierviewed),
         refmodifieduser = P_RefUser, modified = localtimestamp
   WHERE bookingnumber = P_BookingNumber AND refsupplier IS NOT NULL
  RETURNING id INTO v_id;
  IF v_id IS NULL THEN RAISE EXCEPTION 'Invalid booking number.'; END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- Bookings for supplier systems: new ones (created since the sync time and never exported) or,
-- with P_IsModified, those changed since the sync time after their last export.
CREATE FUNCTION ExportBookingList_S(P_RefPortIds text DEFAULT NULL, P_RefSupplierId text DEFAULT NULL,
  P_IsModified boolean DEFAULT NULL, P_SyncDateTime timestamp DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "ExternalId" bigint, "BookingNumber" text, "GroupNumber" text, "RefBookingType" bigint,
  "RefClient" bigint, "AccountNo" text, "RefPort" bigint, "RefVehicleTypeRequest" bigint, "RefBookingStatus" bigint,
  "BookingStatusDate" timestamp, "IsActive" boolean, "NoOfPax" integer, "BookingDate" timestamp, "NoOfBags" integer,
  "NoOfLegs" integer, "NoOfStops" integer, "ChauffeurInstructions" text, "ClientInstructions" text,
  "DispatchInstructions" text, "AdminInstructions" text, "ClientReferenceNo" text, "ClientReferenceNo2" text,
  "ContactRequester" text, "ContactRequesterPhone" text, "ContactRequesterEmail" text, "BookingPaxEmail" text,
  "BookingPaxContact" text, "PaxNameSign" text, "MiscNotes" text, "EmailExtra" text, "ExternalAccountNo" text,
  "AppointmentDate" timestamp, "RefRegionPort" bigint, "CheckedBaggage" boolean, "TotalDistance" integer,
  "QuoteToClient" numeric, "IsLevyApplied" boolean, "LevyAmount" numeric, "IsReturnBooking" boolean,
  "ReferenceBookingNumber" text, "NoOfCarryOn" bigint, "BookingSourceId" bigint, "RefUser" bigint)
LANGUAGE sql STABLE AS $$
  SELECT b.id, b.id, b.bookingnumber, b.groupnumber, b.refbookingtype, b.refclient, coalesce(c.accountno, b.accountno),
         b.refport, b.refvehicletyperequest, b.refbookingstatus, b.bookingstatusdate, b.isactive, b.noofpax,
         coalesce(b.bookingdate, b.created), b.noofbags, b.nooflegs, b.noofstops, b.chauffeurinstructions,
         b.clientinstructions, b.dispatchinstructions, b.admininstructions, b.clientreferenceno, b.clientreferenceno2,
         b.contactrequester, b.contactrequesterphone, b.contactrequesteremail, b.bookingpaxemail, b.bookingpaxcontact,
         b.paxnamesign, b.miscnotes, b.emailextra, b.externalaccountno, b.appointmentdate, b.refregionport,
         b.checkedbaggage, b.totaldistance, b.quotetoclient, b.islevyapplied, b.levyamount, b.isreturnbooking,
         b.referencebookingnumber, b.noofcarryon, b.refbookingsource, b.refuser
  FROM booking b LEFT JOIN client c ON c.id = b.refclient
  WHERE b.isactive AND NOT b.isquote AND coalesce(b.refbookingstatus, 0) <> 12
    AND (supplier_idlist(P_RefPortIds) IS NULL OR b.refport = ANY (supplier_idlist(P_RefPortIds)))
    AND (supplier_idlist(P_RefSupplierId) IS NULL OR b.refsupplier = ANY (supplier_idlist(P_RefSupplierId)))
    AND CASE WHEN coalesce(P_IsModified, false)
             THEN b.exporteddate IS NOT NULL AND b.modified > b.exporteddate AND b.modified >= P_SyncDateTime
             ELSE b.exporteddate IS NULL AND b.created >= P_SyncDateTime END
  ORDER BY b.id $$;

-- The children of an exported booking, each carrying its own id as ExternalId.
CREATE FUNCTION ExportBookingPoint_S(P_BookingId bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "ExternalId" bigint, "RefBooking" bigint, "RefBookingPointType" bigint, "RefSuburb" bigint,
  "Suburb" text, "SuburbPostCode" text, "RefState" bigint, "RefFacility" bigint, "FacilityCode" text,
  "FacilityDescription" text, "RefFacilityType" bigint, "IsActive" boolean, "AddressLine" text,
  "AddressDescription" text, "PhoneNo" text, "SpecialInstructions" text, "FlightNo" text, "ETA" timestamp,
  "LegNo" integer, "Latitude" double precision, "Longitude" double precision, "RefTravelClass" bigint)
LANGUAGE sql STABLE AS $$
  SELECT bp.id, bp.id, bp.refbooking, bp.refbookingpointtype, bp.refsuburb, coalesce(su.description, bp.suburbname),
         su.postcode, su.refstate, bp.reffacility, f.code, f.description, f.reffacilitytype, bp.isactive, bp.addressline,
         bp.addressdescription, bp.phoneno, bp.specialinstructions, bp.flightno, bp.eta, bp.legno, bp.latitude,
         bp.longitude, bp.reftravelclass
  FROM bookingpoint bp LEFT JOIN suburb su ON su.id = bp.refsuburb LEFT JOIN facility f ON f.id = bp.reffacility
  WHERE bp.refbooking = P_BookingId AND bp.isactive
  ORDER BY CASE bp.refbookingpointtype WHEN 1 THEN 0 WHEN 3 THEN 1 ELSE 2 END, bp.legno, bp.id $$;

CREATE FUNCTION ExportBookingPassenger_S(P_RefBooking bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "RefBooking" bigint, "RefPassenger" bigint, "RefClient" bigint, "RefContactTitle" bigint,
  "ContactTitleDesc" text, "FirstName" text, "LastName" text, "PhoneNo" text, "Email" text, "SpecialInstructions" text,
  "MemberId" text, "IsPermanent" boolean, "IsActive" boolean)
LANGUAGE sql STABLE AS $$
  SELECT bpx.id, bpx.refbooking, p.id, p.refclient, p.refcontacttitle, ct.description, p.firstname, p.lastname,
         p.phoneno, p.email, p.specialinstructions, p.code, p.ispermanent, p.isactive
  FROM bookingpassenger bpx JOIN passenger p ON p.id = bpx.refpassenger
  LEFT JOIN contacttitle ct ON ct.id = p.refcontacttitle
  WHERE bpx.refbooking = P_RefBooking ORDER BY bpx.id $$;

CREATE FUNCTION ExportBookingRequest_S(P_RefBooking bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "ExternalId" bigint, "RefBooking" bigint, "RefRequest" bigint, "Code" text,
  "RequestDescription" text)
LANGUAGE sql STABLE AS $$
  SELECT br.id, br.id, br.refbooking, br.refrequest, r.code, r.description
  FROM bookingrequest br JOIN request r ON r.id = br.refrequest
  WHERE br.refbooking = P_RefBooking ORDER BY br.id $$;

-- A supplier system acknowledges the bookings it took: P_BookingDetails lists their ids
-- ('12,13' or '~12~13~'); each is stamped as exported now.
CREATE FUNCTION ExportBooking_U(P_BookingDetails text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  WITH done AS (UPDATE booking SET exporteddate = localtimestamp
                WHERE id = ANY (supplier_idlist(P_BookingDetails)) RETURNING id)
  SELECT count(*) FROM done $$;

-- Bookings cancelled since the sync time at the given ports and suppliers.
CREATE FUNCTION ExportCancelBooking_S(P_RefPortIds text DEFAULT NULL, P_RefSupplierId text DEFAULT NULL,
  P_SyncDateTime timestamp DEFAULT NULL)
RETURNS TABLE ("BookingId" bigint, "BookingNumber" text, "BookingStatusId" bigint, "BookingCancelDate" timestamp,
  "CancelReason" text, "CancelUser" text, "CancelNumber" text)
LANGUAGE sql STABLE AS $$
  SELECT b.id, b.bookingnumber, b.refbookingstatus, coalesce(b.bookingcanceldate, b.bookingstatusdate, b.modified),
         b.cancelreason, b.canceluser, b.cancelnumber
  FROM booking b
  WHERE b.refbookingstatus = 12
    AND coalesce(b.bookingcanceldate, b.bookingstatusdate, b.modified) >= P_SyncDateTime
    AND (supplier_idlist(P_RefPortIds) IS NULL OR b.refport = ANY (supplier_idlist(P_RefPortIds)))
    AND (supplier_idlist(P_RefSupplierId) IS NULL OR b.refsupplier = ANY (supplier_idlist(P_RefSupplierId)))
  ORDER BY 4, b.id $$;

-- A supplier reports a completed job by the client reference it was given: the computed price and
-- completion date go on the (latest active) booking with that reference, whose id is returned.
CREATE FUNCTION ImportBookingResult_U(P_ClientReferenceNo text DEFAULT NULL, P_PriceComputed numeric DEFAULT NULL,
  P_DateCompleted timestamp DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_BookingID" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  SELECT max(id) INTO v_id FROM booking WHERE clientreferenceno = P_ClientReferenceNo AND isactive;
  IF v_id IS NULL THEN RAISE EXCEPTION 'Invalid client reference number: %', P_ClientReferenceNo; END IF;
  UPDATE booking SET pricecomputed = P_PriceComputed, datecompleted = P_DateCompleted,
         refmodifieduser = P_RefUser, modified = localtimestamp WHERE id = v_id;
  RETURN QUERY SELECT v_id;
END $$;

-- One extra of an imported job; an extra with the same code on the booking is updated.
CREATE FUNCTION ImportBookingSundries_IU(P_Description text DEFAULT NULL, P_Amount numeric DEFAULT NULL,
  P_Code text DEFAULT NULL, P_RefBooking bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  UPDATE importedsundry SET description = P_Description, amount = coalesce(P_Amount, 0), refuser = P_RefUser,
         modified = localtimestamp
   WHERE refbooking = P_RefBooking AND code IS NOT DISTINCT FROM P_Code RETURNING id INTO v_id;
  IF v_id IS NULL THEN
    INSERT INTO importedsundry (refbooking, code, description, amount, refuser)
    VALUES (P_RefBooking, P_Code, P_Description, coalesce(P_Amount, 0), P_RefUser) RETURNING id INTO v_id;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;
