-- Bookings: save (api/Booking, api/ExcessBooking), read back (api/ReadBooking and the child
-- loaders every booking list shares), sundries, e-mail flags, pickup time, cancel and reinstate.
ALTER TABLE booking ADD COLUMN IF NOT EXISTS rejectreason bigint;
INSERT INTO bookingstatus VALUES (2, 'Confirmed'), (5, 'Dispatched') ON CONFLICT DO NOTHING;

-- Sundry (extra charge) lines of a booking; the quotes area may create the same table.
CREATE TABLE IF NOT EXISTS bookingsundry (id bigserial PRIMARY KEY, refbooking bigint REFERENCES booking,
  refbookingsundry bigint, code text, description text, isprovidedbycompanyflag boolean NOT NULL DEFAULT false, amount numeric);

-- Ids from a "~"- or ","-separated list such as "~12~15~" or "10~11~"; empty parts are skipped.
CREATE FUNCTION booking_idlist(p_list text) RETURNS SETOF bigint LANGUAGE sql IMMUTABLE AS $$
  SELECT x::bigint FROM regexp_split_to_table(coalesce(p_list, ''), '[~,]') x WHERE x ~ '^\s*[0-9]+\s*$' $$;

-- A booking as BookingModel reads it (the list procedures of 31_booking_lists.sql return it too).
CREATE VIEW bookingview AS
  SELECT b.id AS "Id", b.bookingnumber AS "BookingNumber", b.refbookingtype AS "RefBookingType", b.refclient AS "RefClient",
         b.accountno AS "AccountNo", CASE WHEN b.refbookingtype = 3 THEN b.quotetoclient ELSE 0 END AS "ExcessAmount",
         b.refport AS "RefPort", b.refvehicletyperequest AS "RefVehicleTypeRequest", b.isactive AS "IsActive",
         b.noofpax AS "NoOfPax", b.bookingdate AS "BookingDate", b.noofbags AS "NoOfBags",
         b.chauffeurinstructions AS "ChauffeurInstructions", b.clientreferenceno AS "ClientReferenceNo",
         b.clientreferenceno2 AS "ClientReferenceNo2", b.refuser AS "RefUser", b.nooflegs AS "NoOfLegs",
         b.appointmentdate AS "AppointmentDate", b.bookingstatusdate AS "BookingStatusDate", u.login AS "Username",
         (SELECT '~' || string_agg(r.refrequest::text, '~' ORDER BY r.id) || '~' FROM bookingrequest r WHERE r.refbooking = b.id) AS "delimitedRequestId",
         b.bookingpaxemail AS "BookingPaxEmail", b.bookingpaxcontact AS "BookingPaxContact", b.noofstops AS "NoOfStops",
         coalesce(p.etgflag, false) AS "EtgFlag", b.refcreditcard AS "RefCreditCard", b.contactrequester AS "ContactRequester",
         b.contactrequesterphone AS "ContactRequesterPhone", b.contactrequesteremail AS "ContactRequesterEmail",
         b.refregionport AS "RefRegionPort", b.refbookingstatus AS "RefBookingStatus", b.checkedbaggage AS "CheckedBaggage",
         b.clientinstructions AS "ClientInstructions", b.dispatchinstructions AS "DispatchInstructions",
         b.admininstructions AS "AdminInstructions", b.emailextra AS "EmailExtra", b.miscnotes AS "MiscNotes",
         b.paxnamesign AS "PaxNameSign", b.externalaccountno AS "ExternalAccountNo", b.externalid AS "ExternalId",
         b.groupnumber AS "GroupNumber", b.totaldistance AS "TotalDistance", b.refcontact AS "UserId",
         e.refcostcenter AS "CostCenterId", b.islevyapplied AS "IsLevyApplied", b.levyamount AS "LevyAmount",
         b.refbookingsource AS "BookingSourceId", b.quotetoclient AS "QuoteToClient", coalesce(e.asdirected, false) AS "BookByHour",
         (SELECT max(bp.estimatedendtime) FROM bookingpoint bp WHERE bp.refbooking = b.id) AS "EstimatedEndTime",
         b.isreturnbooking AS "IsReturnBooking", b.referencebookingnumber AS "ReferenceBookingNumber",
         b.noofcarryon AS "NoOfCarryOn", b.isquote AS "IsQuote", b.isquote AS "QuoteJob"
  FROM booking b LEFT JOIN port p ON p.id = b.refport LEFT JOIN bookingextension e ON e.refbooking = b.id
       LEFT JOIN appuser u ON u.id = b.refuser;

-- Writes the booking header (new when P_Id is NULL or not positive) and returns its id.
CREATE FUNCTION CustomerAPI_Booking_IU(P_Id bigint DEFAULT NULL, P_RefBookingEvent bigint DEFAULT NULL,
  P_RefBookingType bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_AccountNo text DEFAULT NULL, P_RefPort bigint DEFAULT NULL,
  P_RefVehicleTypeRequest bigint DEFAULT NULL, P_RefVehicleRequest bigint DEFAULT NULL, P_RefChauffeurRequest bigint DEFAULT NULL,
  P_RefChauffeur bigint DEFAULT NULL, P_RefBookingStatus bigint DEFAULT NULL, P_RefContact bigint DEFAULT NULL,
  P_BookingNumber text DEFAULT NULL, P_RefSupplier bigint DEFAULT NULL, P_NoOfPax integer DEFAULT NULL,
  P_BookingDate timestamp DEFAULT NULL, P_NoOfBags integer DEFAULT NULL, P_CostOffload numeric DEFAULT NULL,
  P_QuoteToClient numeric DEFAULT NULL, P_ChauffeurInstructions text DEFAULT NULL, P_DispatchInstructions text DEFAULT NULL,
  P_AdminInstructions text DEFAULT NULL, P_NoOFStops integer DEFAULT NULL, P_ClientInstructions text DEFAULT NULL,
  P_CheckedBaggage boolean DEFAULT NULL, P_RefBookingSource bigint DEFAULT NULL, P_EmailToClient boolean DEFAULT NULL,
  P_EmailToPassenger boolean DEFAULT NULL, P_EmailToSupplier boolean DEFAULT NULL, P_EmailToOther boolean DEFAULT NULL,
  P_EmailExtra text DEFAULT NULL, P_ClientReferenceNo text DEFAULT NULL, P_ContactRequester text DEFAULT NULL,
  P_ContactRequesterPhone text DEFAULT NULL, P_ContactRequesterEmail text DEFAULT NULL, P_RefUser bigint DEFAULT NULL,
  P_NoOfLegs integer DEFAULT NULL, P_IsQuote boolean DEFAULT NULL, P_RefChargeStatus bigint DEFAULT NULL,
  P_BookingPaxEmail text DEFAULT NULL, P_BookingPaxContact text DEFAULT NULL, P_RefModifiedUser bigint DEFAULT NULL,
  P_RefCreditCard bigint DEFAULT NULL, P_BaseContractorCost numeric DEFAULT NULL, P_DriverPayStatus text DEFAULT NULL,
  P_AppointmentDate timestamp DEFAULT NULL, P_RefCreditCardTransactionStatus bigint DEFAULT NULL,
  P_ClientReferenceNo1 text DEFAULT NULL, P_IsImported boolean DEFAULT NULL, P_PaxNameSign text DEFAULT NULL,
  P_RefSuburb bigint DEFAULT NULL, P_RefRegionPort bigint DEFAULT NULL, P_NoOfSuitcase integer DEFAULT NULL,
  P_IsActive boolean DEFAULT NULL, P_OffloadRegoNumber text DEFAULT NULL, P_OffloadChaufferName text DEFAULT NULL,
  P_OffloadMobileNumber text DEFAULT NULL, P_RefFocVehicleType bigint DEFAULT NULL, P_TotalDistance integer DEFAULT NULL,
  P_RefCopyBooking bigint DEFAULT NULL, P_IsLevyApplied boolean DEFAULT NULL, P_LevyAmount numeric DEFAULT NULL,
  P_IsReturnBooking boolean DEFAULT NULL, P_ReferenceBookingNumber text DEFAULT NULL, P_NoOfCarryOn bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint; v_client bigint := P_RefClient; v_account text;
BEGIN
  IF coalesce(P_AccountNo, '') <> '' THEN
    SELECT id, accountno INTO v_client, v_account FROM client WHERE accountno = P_AccountNo;
    v_client := coalesce(v_client, P_RefClient);
  END IF;
  SELECT coalesce(v_account, accountno) INTO v_account FROM client WHERE id = v_client;
  IF P_Id > 0 THEN SELECT id INTO v_id FROM booking WHERE id = P_Id; END IF;
  IF v_id IS NULL THEN
    INSERT INTO booking (refclient) VALUES (v_client) RETURNING id INTO v_id;
  END IF;
  UPDATE booking SET refbookingtype = P_RefBookingType, refclient = v_client, accountno = v_account, refport = P_RefPort,
    refvehicletyperequest = P_RefVehicleTypeRequest, refvehiclerequest = P_RefVehicleRequest,
    refchauffeurrequest = P_RefChauffeurRequest, refchauffeur = P_RefChauffeur,
    bookingstatusdate = CASE WHEN refbookingstatus IS DISTINCT FROM P_RefBookingStatus THEN localtimestamp ELSE bookingstatusdate END,
    refbookingstatus = P_RefBookingStatus, refcontact = P_RefContact,
    bookingnumber = coalesce(nullif(P_BookingNumber, ''), bookingnumber, 'BK' || lpad(v_id::text, 7, '0')),
    refsupplier = P_RefSupplier, noofpax = coalesce(P_NoOfPax, 0), bookingdate = P_BookingDate, noofbags = P_NoOfBags,
    costoffload = P_CostOffload, quotetoclient = coalesce(P_QuoteToClient, 0), chauffeurinstructions = P_ChauffeurInstructions,
    dispatchinstructions = P_DispatchInstructions, admininstructions = P_AdminInstructions, noofstops = P_NoOFStops,
    clientinstructions = P_ClientInstructions, checkedbaggage = coalesce(P_CheckedBaggage, false),
    refbookingsource = P_RefBookingSource, emailtoclient = coalesce(P_EmailToClient, false),
    emailtopassenger = coalesce(P_EmailToPassenger, false), emailtosupplier = coalesce(P_EmailToSupplier, false),
    emailtoother = coalesce(P_EmailToOther, false), emailextra = P_EmailExtra, clientreferenceno = P_ClientReferenceNo,
    contactrequester = P_ContactRequester, contactrequesterphone = P_ContactRequesterPhone,
    contactrequesteremail = P_ContactRequesterEmail, refuser = coalesce(refuser, P_RefUser), nooflegs = coalesce(P_NoOfLegs, 0),
    isquote = coalesce(P_IsQuote, false), refchargestatus = P_RefChargeStatus, bookingpaxemail = P_BookingPaxEmail,
    bookingpaxcontact = P_BookingPaxContact, refmodifieduser = coalesce(P_RefModifiedUser, P_RefUser),
    refcreditcard = P_RefCreditCard, basecontractorcost = P_BaseContractorCost, driverpaystatus = P_DriverPayStatus,
    appointmentdate = P_AppointmentDate, refcreditcardtransactionstatus = P_RefCreditCardTransactionStatus,
    clientreferenceno2 = P_ClientReferenceNo1, isimported = coalesce(P_IsImported, false), paxnamesign = P_PaxNameSign,
    refsuburb = P_RefSuburb, refregionport = P_RefRegionPort, noofsuitcase = P_NoOfSuitcase, isactive = coalesce(P_IsActive, true),
    offloadregonumber = P_OffloadRegoNumber, offloadchauffername = P_OffloadChaufferName,
    offloadmobilenumber = P_OffloadMobileNumber, reffocvehicletype = P_RefFocVehicleType, totaldistance = P_TotalDistance,
    refcopybooking = P_RefCopyBooking, islevyapplied = coalesce(P_IsLevyApplied, false), levyamount = coalesce(P_LevyAmount, 0),
    isreturnbooking = coalesce(P_IsReturnBooking, false), referencebookingnumber = P_ReferenceBookingNumber,
    noofcarryon = P_NoOfCarryOn, modified = localtimestamp
  WHERE id = v_id;
  RETURN QUERY SELECT v_id;
END $$;

-- The excess quote booking: the same header, billed to the client of P_AccountNo when that is given.
CREATE FUNCTION CustomerAPI_ExcessBooking_IU(P_Id bigint DEFAULT NULL, P_RefBookingEvent bigint DEFAULT NULL,
  P_RefBookingType bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_AccountNo text DEFAULT NULL, P_RefPort bigint DEFAULT NULL,
  P_RefVehicleTypeRequest bigint DEFAULT NULL, P_RefVehicleRequest bigint DEFAULT NULL, P_RefChauffeurRequest bigint DEFAULT NULL,
  P_RefChauffeur bigint DEFAULT NULL, P_RefBookingStatus bigint DEFAULT NULL, P_RefContact bigint DEFAULT NULL,
  P_BookingNumber text DEFAULT NULL, P_RefSupplier bigint DEFAULT NULL, P_NoOfPax integer DEFAULT NULL,
  P_BookingDate timestamp DEFAULT NULL, P_NoOfBags integer DEFAULT NULL, P_CostOffload numeric DEFAULT NULL,
  P_QuoteToClient numeric DEFAULT NULL, P_ChauffeurInstructions text DEFAULT NULL, P_DispatchInstructions text DEFAULT NULL,
  P_AdminInstructions text DEFAULT NULL, P_NoOFStops integer DEFAULT NULL, P_ClientInstructions text DEFAULT NULL,
  P_CheckedBaggage boolean DEFAULT NULL, P_RefBookingSource bigint DEFAULT NULL, P_EmailToClient boolean DEFAULT NULL,
  P_EmailToPassenger boolean DEFAULT NULL, P_EmailToSupplier boolean DEFAULT NULL, P_EmailToOther boolean DEFAULT NULL,
  P_EmailExtra text DEFAULT NULL, P_ClientReferenceNo text DEFAULT NULL, P_ContactRequester text DEFAULT NULL,
  P_ContactRequesterPhone text DEFAULT NULL, P_ContactRequesterEmail text DEFAULT NULL, P_RefUser bigint DEFAULT NULL,
  P_NoOfLegs integer DEFAULT NULL, P_IsQuote boolean DEFAULT NULL, P_RefChargeStatus bigint DEFAULT NULL,
  P_BookingPaxEmail text DEFAULT NULL, P_BookingPaxContact text DEFAULT NULL, P_RefModifiedUser bigint DEFAULT NULL,
  P_RefCreditCard bigint DEFAULT NULL, P_BaseContractorCost numeric DEFAULT NULL, P_DriverPayStatus text DEFAULT NULL,
  P_AppointmentDate timestamp DEFAULT NULL, P_RefCreditCardTransactionStatus bigint DEFAULT NULL,
  P_ClientReferenceNo1 text DEFAULT NULL, P_IsImported boolean DEFAULT NULL, P_PaxNameSign text DEFAULT NULL,
  P_RefSuburb bigint DEFAULT NULL, P_RefRegionPort bigint DEFAULT NULL, P_NoOfSuitcase integer DEFAULT NULL,
  P_IsActive boolean DEFAULT NULL, P_OffloadRegoNumber text DEFAULT NULL, P_OffloadChaufferName text DEFAULT NULL,
  P_OffloadMobileNumber text DEFAULT NULL, P_RefFocVehicleType bigint DEFAULT NULL, P_TotalDistance integer DEFAULT NULL,
  P_RefCopyBooking bigint DEFAULT NULL, P_IsLevyApplied boolean DEFAULT NULL, P_LevyAmount numeric DEFAULT NULL,
  P_IsReturnBooking boolean DEFAULT NULL, P_ReferenceBookingNumber text DEFAULT NULL, P_NoOfCarryOn bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  SELECT * FROM CustomerAPI_Booking_IU(P_Id, P_RefBookingEvent, P_RefBookingType, P_RefClient, P_AccountNo, P_RefPort,
    P_RefVehicleTypeRequest, P_RefVehicleRequest, P_RefChauffeurRequest, P_RefChauffeur, P_RefBookingStatus, P_RefContact,
    P_BookingNumber, P_RefSupplier, P_NoOfPax, P_BookingDate, P_NoOfBags, P_CostOffload, P_QuoteToClient,
    P_ChauffeurInstructions, P_DispatchInstructions, P_AdminInstructions, P_NoOFStops, P_ClientInstructions, P_CheckedBaggage,
    P_RefBookingSource, P_EmailToClient, P_EmailToPassenger, P_EmailToSupplier, P_EmailToOther, P_EmailExtra,
    P_ClientReferenceNo, P_ContactRequester, P_ContactRequesterPhone, P_ContactRequesterEmail, P_RefUser, P_NoOfLegs,
    P_IsQuote, P_RefChargeStatus, P_BookingPaxEmail, P_BookingPaxContact, P_RefModifiedUser, P_RefCreditCard,
    P_BaseContractorCost, P_DriverPayStatus, P_AppointmentDate, P_RefCreditCardTransactionStatus, P_ClientReferenceNo1,
    P_IsImported, P_PaxNameSign, P_RefSuburb, P_RefRegionPort, P_NoOfSuitcase, P_IsActive, P_OffloadRegoNumber,
    P_OffloadChaufferName, P_OffloadMobileNumber, P_RefFocVehicleType, P_TotalDistance, P_RefCopyBooking, P_IsLevyApplied,
    P_LevyAmount, P_IsReturnBooking, P_ReferenceBookingNumber, P_NoOfCarryOn) $$;

CREATE FUNCTION CustomerAPI_BookingPoint_IU(P_Id bigint DEFAULT NULL, P_RefBooking bigint DEFAULT NULL,
  P_RefBookingPointType bigint DEFAULT NULL, P_RefSuburb bigint DEFAULT NULL, P_RefFacility bigint DEFAULT NULL,
  P_IsActive boolean DEFAULT NULL, P_FlightNo text DEFAULT NULL, P_AddressLine text DEFAULT NULL,
  P_AddressDescription text DEFAULT NULL, P_PhoneNo text DEFAULT NULL, P_ETA timestamp DEFAULT NULL,
  P_SpecialInstructions text DEFAULT NULL, P_Latitude double precision DEFAULT NULL, P_Longitude double precision DEFAULT NULL,
  P_LegNo integer DEFAULT NULL, P_RefUser bigint DEFAULT NULL, P_SuburbName text DEFAULT NULL,
  P_RefFacilityMeetingPoint bigint DEFAULT NULL, P_RefVehicleType bigint DEFAULT NULL, P_RefPort bigint DEFAULT NULL,
  P_RefContact bigint DEFAULT NULL, P_AsDirected boolean DEFAULT NULL, P_EstimatedEndTime timestamp DEFAULT NULL,
  P_RefTravelClass bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  UPDATE bookingpoint SET refbookingpointtype = P_RefBookingPointType, refsuburb = P_RefSuburb, reffacility = P_RefFacility,
    reffacilitymeetingpoint = P_RefFacilityMeetingPoint, isactive = coalesce(P_IsActive, true), flightno = P_FlightNo,
    addressline = P_AddressLine, addressdescription = P_AddressDescription, phoneno = P_PhoneNo, eta = P_ETA,
    specialinstructions = P_SpecialInstructions, latitude = P_Latitude, longitude = P_Longitude, legno = P_LegNo,
    suburbname = P_SuburbName, reftravelclass = P_RefTravelClass, estimatedendtime = P_EstimatedEndTime
  WHERE id = P_Id AND refbooking = P_RefBooking RETURNING id INTO v_id;
  IF v_id IS NULL THEN
    INSERT INTO bookingpoint (refbooking, refbookingpointtype, refsuburb, reffacility, reffacilitymeetingpoint, isactive, flightno,
      addressline, addressdescription, phoneno, eta, specialinstructions, latitude, longitude, legno, suburbname, reftravelclass,
      estimatedendtime)
    VALUES (P_RefBooking, P_RefBookingPointType, P_RefSuburb, P_RefFacility, P_RefFacilityMeetingPoint, coalesce(P_IsActive, true),
      P_FlightNo, P_AddressLine, P_AddressDescription, P_PhoneNo, P_ETA, P_SpecialInstructions, P_Latitude, P_Longitude, P_LegNo,
      P_SuburbName, P_RefTravelClass, P_EstimatedEndTime)
    RETURNING id INTO v_id;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- Sets the booking's region from the first region of its port (ETG ports only call it).
CREATE FUNCTION BookingRegion_U(P_BookingId bigint DEFAULT NULL, P_PortId bigint DEFAULT NULL, P_SuburbId bigint DEFAULT NULL,
  P_RefUser bigint DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  UPDATE booking b SET refregionport = coalesce(b.refregionport, rp.id), refregion = rp.refregion
  FROM (SELECT rp.id, rp.refregion FROM regionport rp
        WHERE rp.refport = coalesce(P_PortId, (SELECT refport FROM suburb WHERE id = P_SuburbId)) ORDER BY rp.id LIMIT 1) rp
  WHERE b.id = P_BookingId $$;

-- The passenger record (new when @P_ID is NULL or unknown); returns its id.
CREATE FUNCTION Passenger_IU(P_ID bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_RefVehicleType bigint DEFAULT NULL,
  P_RefChauffeur bigint DEFAULT NULL, P_RefPassengerPriority bigint DEFAULT NULL, P_RefPassengerSensitivityLevel bigint DEFAULT NULL,
  P_RefContactTitle bigint DEFAULT NULL, P_Code text DEFAULT NULL, P_StartDate timestamp DEFAULT NULL, P_IsActive boolean DEFAULT NULL,
  P_FirstName text DEFAULT NULL, P_LastName text DEFAULT NULL, P_IsPermanent boolean DEFAULT NULL, P_PhoneNo text DEFAULT NULL,
  P_Email text DEFAULT NULL, P_SpecialInstructions text DEFAULT NULL, P_RefUser bigint DEFAULT NULL,
  P_IsFrequentFlyer boolean DEFAULT NULL, P_RefContact bigint DEFAULT NULL, P_RefSensitivityLevel bigint DEFAULT NULL,
  P_IsUnder18 boolean DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  UPDATE passenger SET refclient = coalesce(P_RefClient, refclient), refcontact = coalesce(P_RefContact, refcontact),
    refcontacttitle = coalesce(P_RefContactTitle, refcontacttitle), code = coalesce(P_Code, code), firstname = P_FirstName,
    lastname = P_LastName, phoneno = P_PhoneNo, email = P_Email, isactive = coalesce(P_IsActive, true)
  WHERE id = P_ID RETURNING id INTO v_id;
  IF v_id IS NULL THEN
    INSERT INTO passenger (refclient, refcontact, refcontacttitle, refvehicletype, refchauffeur, refsensitivitylevel, code, startdate,
      firstname, lastname, phoneno, email, specialinstructions, isactive, ispermanent)
    VALUES (P_RefClient, P_RefContact, P_RefContactTitle, P_RefVehicleType, P_RefChauffeur,
      coalesce(P_RefSensitivityLevel, P_RefPassengerSensitivityLevel), P_Code, coalesce(P_StartDate, localtimestamp), P_FirstName,
      P_LastName, P_PhoneNo, P_Email, P_SpecialInstructions, coalesce(P_IsActive, true), coalesce(P_IsPermanent, false))
    RETURNING id INTO v_id;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- Makes the booking's passenger links exactly the listed passengers.
CREATE FUNCTION BookingPassenger_IU(P_RefBooking bigint DEFAULT NULL, P_PassengerIdList text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  DELETE FROM bookingpassenger WHERE refbooking = P_RefBooking AND refpassenger NOT IN (SELECT booking_idlist(P_PassengerIdList));
  INSERT INTO bookingpassenger (refbooking, refpassenger)
    SELECT DISTINCT P_RefBooking, i FROM booking_idlist(P_PassengerIdList) i
    WHERE NOT EXISTS (SELECT 1 FROM bookingpassenger WHERE refbooking = P_RefBooking AND refpassenger = i) $$;

CREATE FUNCTION CustomerAPI_BookingExtension_IU(P_RefBooking bigint DEFAULT NULL, P_RefCostCenter bigint DEFAULT NULL,
  P_AsDirected boolean DEFAULT NULL, P_RefUser bigint DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  INSERT INTO bookingextension (refbooking, refcostcenter, asdirected, refuser)
  VALUES (P_RefBooking, P_RefCostCenter, coalesce(P_AsDirected, false), P_RefUser)
  ON CONFLICT (refbooking) DO UPDATE SET refcostcenter = EXCLUDED.refcostcenter, asdirected = EXCLUDED.asdirected,
    refuser = EXCLUDED.refuser $$;

-- Makes the booking's special requests exactly the listed request ids.
CREATE FUNCTION CustomerAPI_BookingRequest_IU(P_RefBooking bigint DEFAULT NULL, P_RequestIdList text DEFAULT NULL,
  P_AsDirected boolean DEFAULT NULL, P_RefUser bigint DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM bookingrequest WHERE refbooking = P_RefBooking AND refrequest NOT IN (SELECT booking_idlist(P_RequestIdList));
  INSERT INTO bookingrequest (refbooking, refrequest)
    SELECT DISTINCT P_RefBooking, i FROM booking_idlist(P_RequestIdList) i
    WHERE NOT EXISTS (SELECT 1 FROM bookingrequest WHERE refbooking = P_RefBooking AND refrequest = i) $$;

CREATE FUNCTION CustomerAPI_Discount_IU(P_RefBooking bigint DEFAULT NULL, P_VoucherId bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  INSERT INTO bookingvoucher (refbooking, refvoucher) VALUES (P_RefBooking, P_VoucherId)
  ON CONFLICT (refbooking) DO UPDATE SET refvoucher = EXCLUDED.refvoucher $$;

-- After an API save: the port and card, and the passenger count when none was given.
CREATE FUNCTION ApiBookingMisc_U(P_BookingId bigint DEFAULT NULL, P_RefPassenger text DEFAULT NULL, P_Port bigint DEFAULT NULL,
  P_RefCreditCard bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  UPDATE booking SET refport = coalesce(P_Port, refport), refcreditcard = P_RefCreditCard,
    noofpax = CASE WHEN noofpax > 0 THEN noofpax ELSE (SELECT count(*) FROM booking_idlist(P_RefPassenger)) END,
    refmodifieduser = P_RefUser, modified = localtimestamp
  WHERE id = P_BookingId $$;

CREATE FUNCTION BookingRejectReason_IUD(P_BookingId bigint DEFAULT NULL, P_RejectReason bigint DEFAULT NULL,
  P_ChargeStatus bigint DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  UPDATE booking SET rejectreason = P_RejectReason, refchargestatus = P_ChargeStatus WHERE id = P_BookingId $$;

-- Reading a booking back: by id, or by number when no id is given, within the API key's client.
CREATE FUNCTION CustomerAPI_Booking_S(P_Id bigint DEFAULT NULL, P_BookingNumber text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS SETOF bookingview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT * FROM bookingview WHERE "RefClient" = v_client
    AND CASE WHEN P_Id IS NOT NULL THEN "Id" = P_Id ELSE "BookingNumber" = P_BookingNumber END
  ORDER BY "Id" DESC LIMIT 1;
END $$;

CREATE VIEW bookingclientview AS
  SELECT id AS "Id", code AS "Code", description AS "Description", accountno AS "AccountNo",
         defaultcontactname AS "DefaultContactName", defaultcontactphone AS "DefaultContactPhone", isactive AS "IsActive",
         isordernumberrequired AS "IsOrderNumberRequired" FROM client;
CREATE FUNCTION BookingAPI_Client_S(P_Id bigint DEFAULT NULL) RETURNS SETOF bookingclientview LANGUAGE sql STABLE AS $$
  SELECT * FROM bookingclientview WHERE "Id" = P_Id $$;
CREATE FUNCTION CustomerAPI_Client_S(P_Id bigint DEFAULT NULL) RETURNS SETOF bookingclientview LANGUAGE sql STABLE AS $$
  SELECT * FROM bookingclientview WHERE "Id" = P_Id $$;

CREATE FUNCTION CustomerAPI_BookingDiscount_S(P_BookingId bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Code" text, "RefVoucherType" bigint, "VoucherType" text, "VoucherValue" numeric,
  "IsSingleUse" boolean, "ExpiryDate" timestamp) LANGUAGE sql STABLE AS $$
  SELECT v.id, v.code, coalesce(v.refvouchertype, 0), t.description, v.vouchervalue, v.issingleuse, v.expirydate
  FROM bookingvoucher bv JOIN voucher v ON v.id = bv.refvoucher LEFT JOIN vouchertype t ON t.id = v.refvouchertype
  WHERE bv.refbooking = P_BookingId $$;

CREATE VIEW bookingpointview AS
  SELECT p.id AS "Id", p.refbooking AS "RefBooking", p.refbookingpointtype AS "RefBookingPointType", p.refsuburb AS "RefSuburb",
         p.isactive AS "IsActive", p.addressline AS "AddressLine", p.addressdescription AS "AddressDescription",
         p.phoneno AS "PhoneNo", p.specialinstructions AS "SpecialInstructions", p.flightno AS "FlightNo", p.eta AS "ETA",
         p.legno AS "LegNo", p.reffacility AS "RefFacility", coalesce(s.description, p.suburbname) AS "Suburb",
         f.description AS "FacilityDescription", p.externalid AS "ExternalId", s.refstate AS "RefState", f.code AS "FacilityCode",
         f.reffacilitytype AS "RefFacilityType", s.postcode AS "SuburbPostCode", p.longitude AS "Longitude",
         p.latitude AS "Latitude", p.reftravelclass AS "RefTravelClass"
  FROM bookingpoint p LEFT JOIN suburb s ON s.id = p.refsuburb LEFT JOIN facility f ON f.id = p.reffacility;
-- Points in route order: pickup, the vias by leg, drop-off.
CREATE FUNCTION BookingAPI_BookingPoint_S(P_BookingId bigint DEFAULT NULL) RETURNS SETOF bookingpointview LANGUAGE sql STABLE AS $$
  SELECT * FROM bookingpointview WHERE "RefBooking" = P_BookingId
  ORDER BY CASE "RefBookingPointType" WHEN 1 THEN 0 WHEN 2 THEN 2 ELSE 1 END, "LegNo", "Id" $$;
CREATE FUNCTION CustomerAPI_BookingPoint_S(P_BookingId bigint DEFAULT NULL) RETURNS SETOF bookingpointview LANGUAGE sql STABLE AS $$
  SELECT * FROM BookingAPI_BookingPoint_S(P_BookingId) $$;

CREATE VIEW bookingpassengerview AS
  SELECT bp.id AS "Id", p.refclient AS "RefClient", bp.refbooking AS "RefBooking", p.id AS "RefPassenger",
         p.refcontacttitle AS "RefContactTitle", p.firstname AS "FirstName", p.lastname AS "LastName", p.phoneno AS "PhoneNo",
         t.description AS "ContactTitleDesc", p.email AS "Email", p.ispermanent AS "IsPermanent", p.isactive AS "IsActive",
         p.specialinstructions AS "SpecialInstructions", p.code AS "MemberId"
  FROM bookingpassenger bp JOIN passenger p ON p.id = bp.refpassenger LEFT JOIN contacttitle t ON t.id = p.refcontacttitle;
CREATE FUNCTION BookingAPI_BookingPassenger_S(P_RefBooking bigint DEFAULT NULL) RETURNS SETOF bookingpassengerview
LANGUAGE sql STABLE AS $$ SELECT * FROM bookingpassengerview WHERE "RefBooking" = P_RefBooking ORDER BY "Id" $$;
CREATE FUNCTION CustomerAPI_BookingPassenger_S(P_RefBooking bigint DEFAULT NULL) RETURNS SETOF bookingpassengerview
LANGUAGE sql STABLE AS $$ SELECT * FROM bookingpassengerview WHERE "RefBooking" = P_RefBooking ORDER BY "Id" $$;

CREATE VIEW bookingrequestview AS
  SELECT br.id AS "Id", br.refbooking AS "RefBooking", br.refrequest AS "RefRequest", r.description AS "RequestDescription",
         br.externalid AS "ExternalId", r.code AS "Code"
  FROM bookingrequest br JOIN request r ON r.id = br.refrequest;
CREATE FUNCTION BookingAPI_BookingRequest_S(P_RefBooking bigint DEFAULT NULL) RETURNS SETOF bookingrequestview
LANGUAGE sql STABLE AS $$ SELECT * FROM bookingrequestview WHERE "RefBooking" = P_RefBooking ORDER BY "Id" $$;
CREATE FUNCTION CustomerAPI_BookingRequest_S(P_RefBooking bigint DEFAULT NULL) RETURNS SETOF bookingrequestview
LANGUAGE sql STABLE AS $$ SELECT * FROM bookingrequestview WHERE "RefBooking" = P_RefBooking ORDER BY "Id" $$;

CREATE FUNCTION CustomerAPI_BookingSundry_S(P_RefBooking bigint DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "RefBookingSundry" bigint, "Description" text, "IsProvidedByCompanyFlag" boolean, "Amount" numeric)
LANGUAGE sql STABLE AS $$
  SELECT id, refbookingsundry, description, isprovidedbycompanyflag, amount FROM bookingsundry WHERE refbooking = P_RefBooking ORDER BY id $$;

-- One sundry line of a booking (new when P_Id is NULL or not positive); returns its id.
CREATE FUNCTION CustomerAPI_BookingSundry_IU(P_Id bigint DEFAULT NULL, P_RefBooking bigint DEFAULT NULL,
  P_RefBookingSundry bigint DEFAULT NULL, P_Description text DEFAULT NULL, P_IsProvidedByCompanyFlag boolean DEFAULT NULL,
  P_Amount numeric DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  UPDATE bookingsundry SET refbookingsundry = P_RefBookingSundry, description = P_Description,
    isprovidedbycompanyflag = coalesce(P_IsProvidedByCompanyFlag, false), amount = P_Amount
  WHERE id = P_Id AND refbooking = P_RefBooking RETURNING id INTO v_id;
  IF v_id IS NULL THEN
    INSERT INTO bookingsundry (refbooking, refbookingsundry, description, isprovidedbycompanyflag, amount)
    VALUES (P_RefBooking, P_RefBookingSundry, P_Description, coalesce(P_IsProvidedByCompanyFlag, false), P_Amount)
    RETURNING id INTO v_id;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- Who receives the booking's e-mails; the booking must belong to the key's client.
CREATE FUNCTION CustomerAPI_BookingEmailFlag_U(P_BookingId bigint DEFAULT NULL, P_EmailToClient boolean DEFAULT NULL,
  P_EmailToPassenger boolean DEFAULT NULL, P_EmailToSupplier boolean DEFAULT NULL, P_EmailToOther boolean DEFAULT NULL,
  P_EmailExtra text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY WITH u AS (UPDATE booking SET emailtoclient = coalesce(P_EmailToClient, false), emailtopassenger = coalesce(P_EmailToPassenger, false),
      emailtosupplier = coalesce(P_EmailToSupplier, false), emailtoother = coalesce(P_EmailToOther, false), emailextra = P_EmailExtra,
      refmodifieduser = P_RefUser, modified = localtimestamp
    WHERE id = P_BookingId AND refclient = v_client RETURNING id)
  SELECT (SELECT id FROM u);
END $$;

-- The pickup time: the pickup point's ETA and the booking date, for the booking of that id or number.
CREATE FUNCTION CustomerAPI_BookingPickupTime_U(P_BookingId bigint DEFAULT NULL, P_BookingNumber text DEFAULT NULL,
  P_PickupTime timestamp DEFAULT NULL, P_BookingApiKey text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint; v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  SELECT id INTO v_id FROM booking WHERE refclient = v_client
    AND CASE WHEN P_BookingId > 0 THEN id = P_BookingId ELSE bookingnumber = P_BookingNumber END;
  IF v_id IS NULL THEN RAISE EXCEPTION 'Booking not found.'; END IF;
  UPDATE bookingpoint SET eta = P_PickupTime WHERE refbooking = v_id AND refbookingpointtype = 1;
  UPDATE booking SET bookingdate = P_PickupTime::date, refmodifieduser = P_RefUser, modified = localtimestamp WHERE id = v_id;
  RETURN QUERY SELECT v_id;
END $$;

-- Cancels the key's booking and answers its cancel number.
CREATE FUNCTION CustomerAPI_CancelBookingStatus_U(P_BookingId bigint DEFAULT NULL, P_BookingStatusId bigint DEFAULT NULL,
  P_VehicleId bigint DEFAULT NULL, P_ChauffeurId bigint DEFAULT NULL, P_BookingStatusDate timestamp DEFAULT NULL,
  P_BookingIsDespatched boolean DEFAULT NULL, P_Notes text DEFAULT NULL, P_CancelReason text DEFAULT NULL,
  P_CancelUser text DEFAULT NULL, P_UserId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("P_CancelNumber" text) LANGUAGE plpgsql AS $$
DECLARE v_number text; v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  UPDATE booking SET refbookingstatus = P_BookingStatusId, bookingstatusdate = coalesce(P_BookingStatusDate, localtimestamp),
    cancelreason = P_CancelReason, canceluser = P_CancelUser, bookingcanceldate = coalesce(P_BookingStatusDate, localtimestamp),
    cancelnumber = 'CX' || coalesce(bookingnumber, id::text),
    refmodifieduser = P_UserId, modified = localtimestamp
  WHERE id = P_BookingId AND refclient = v_client RETURNING cancelnumber INTO v_number;
  IF v_number IS NULL THEN RAISE EXCEPTION 'Booking not found.'; END IF;
  RETURN QUERY SELECT v_number;
END $$;

-- Changes the key's booking to a status; ReturnValue 0 is success, otherwise P_Message says why not.
CREATE FUNCTION CustomerAPI_BookingStatus_U(P_BookingId bigint DEFAULT NULL, P_BookingStatusId bigint DEFAULT NULL,
  P_BookingStatusDate timestamp DEFAULT NULL, P_UserId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL,
  P_BookingRefVehicle bigint DEFAULT NULL, P_BookingRefChauffeur bigint DEFAULT NULL)
RETURNS TABLE ("P_Message" text, "ReturnValue" integer) LANGUAGE plpgsql AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey); v_status bigint;
BEGIN
  SELECT refbookingstatus INTO v_status FROM booking WHERE id = P_BookingId AND refclient = v_client;
  IF NOT FOUND THEN RETURN QUERY SELECT 'Booking not found.', 1; RETURN; END IF;
  IF v_status = P_BookingStatusId THEN
    RETURN QUERY SELECT 'Booking is already in status ' || (SELECT description FROM bookingstatus WHERE id = v_status) || '.', 2;
    RETURN;
  END IF;
  UPDATE booking SET refbookingstatus = P_BookingStatusId, bookingstatusdate = coalesce(P_BookingStatusDate, localtimestamp),
    refvehicle = P_BookingRefVehicle, refchauffeur = P_BookingRefChauffeur, refmodifieduser = P_UserId, modified = localtimestamp,
    cancelreason = CASE WHEN P_BookingStatusId = 12 THEN cancelreason END,
    bookingcanceldate = CASE WHEN P_BookingStatusId = 12 THEN bookingcanceldate END
  WHERE id = P_BookingId;
  RETURN QUERY SELECT 'Booking status changed to ' || coalesce((SELECT description FROM bookingstatus WHERE id = P_BookingStatusId),
    P_BookingStatusId::text) || '.', 0;
END $$;

-- The excess booking of a master booking (number "<master>-E", type 3): updates its amount and returns its id, or 0.
CREATE FUNCTION CustomerAPI_ExcessBookingExist_U(P_BookingId bigint DEFAULT NULL, P_ExcessAmount numeric DEFAULT NULL,
  P_RefUser bigint DEFAULT NULL) RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  WITH u AS (UPDATE booking e SET quotetoclient = P_ExcessAmount, refmodifieduser = P_RefUser, modified = localtimestamp
    FROM booking m WHERE m.id = P_BookingId AND e.refbookingtype = 3 AND e.id <> m.id
      AND (e.bookingnumber = m.bookingnumber || '-E' OR e.groupnumber = m.bookingnumber) RETURNING e.id)
  SELECT coalesce((SELECT min(id) FROM u), 0) $$;

-- The master booking's passengers as passengers of the client of P_AccountNo (the master's client when unknown):
-- an existing passenger of that client with the same names and e-mail, or a new copy.
CREATE FUNCTION CustomerAPI_ExcessBookingPassenger_IU(P_BookingId bigint DEFAULT NULL, P_AccountNo text DEFAULT NULL,
  P_RefUser bigint DEFAULT NULL) RETURNS SETOF bookingpassengerview LANGUAGE plpgsql AS $$
DECLARE v_client bigint; r passenger; v_id bigint;
BEGIN
  SELECT id INTO v_client FROM client WHERE accountno = P_AccountNo;
  IF v_client IS NULL THEN SELECT refclient INTO v_client FROM booking WHERE id = P_BookingId; END IF;
  FOR r IN SELECT p.* FROM bookingpassenger bp JOIN passenger p ON p.id = bp.refpassenger WHERE bp.refbooking = P_BookingId ORDER BY bp.id LOOP
    SELECT id INTO v_id FROM passenger WHERE refclient = v_client AND firstname IS NOT DISTINCT FROM r.firstname
      AND lastname IS NOT DISTINCT FROM r.lastname AND email IS NOT DISTINCT FROM r.email ORDER BY id LIMIT 1;
    IF v_id IS NULL THEN
      INSERT INTO passenger (refclient, refcontact, refcontacttitle, code, firstname, lastname, phoneno, email, specialinstructions)
      VALUES (v_client, r.refcontact, r.refcontacttitle, r.code, r.firstname, r.lastname, r.phoneno, r.email, r.specialinstructions)
      RETURNING id INTO v_id;
    END IF;
    RETURN QUERY SELECT p.id, p.refclient, P_BookingId, p.id, p.refcontacttitle, p.firstname, p.lastname, p.phoneno, t.description,
      p.email, p.ispermanent, p.isactive, p.specialinstructions, p.code
      FROM passenger p LEFT JOIN contacttitle t ON t.id = p.refcontacttitle WHERE p.id = v_id;
  END LOOP;
END $$;

CREATE FUNCTION CustomerAPI_BookingGroupNumber_U(P_BookingId bigint DEFAULT NULL, P_GroupNumber text DEFAULT NULL,
  P_MasterBookingId bigint DEFAULT NULL, P_MasterGroupNumber text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  UPDATE booking SET groupnumber = P_GroupNumber WHERE id = P_BookingId;
  UPDATE booking SET groupnumber = P_MasterGroupNumber WHERE id = P_MasterBookingId $$;
