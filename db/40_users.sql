-- Users, passengers, client contacts and addresses: registration and app keys, account login,
-- profile, passengers of a contact or of an account, client contacts and saved addresses.

-- The contact with this login (ignoring case), other than the contact P_Except.
CREATE FUNCTION login_taken(p_login text, p_except bigint) RETURNS boolean LANGUAGE sql STABLE AS $$
  SELECT EXISTS (SELECT 1 FROM contact WHERE upper(login) = upper(p_login) AND id IS DISTINCT FROM p_except) $$;

-- Registration: a new contact with its login under the key's client, then its passenger.
CREATE FUNCTION CustomerAPI_RegisterUser_I(P_Email text DEFAULT NULL, P_FirstName text DEFAULT NULL, P_LastName text DEFAULT NULL,
  P_Phone text DEFAULT NULL, P_LoginName text DEFAULT NULL, P_Password text DEFAULT NULL, P_RefUser bigint DEFAULT NULL,
  P_RefClient bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
BEGIN
  IF apikey_client(P_BookingApiKey) <> P_RefClient THEN RAISE EXCEPTION 'Invalid API key.'; END IF;
  IF coalesce(P_LoginName, '') = '' THEN RAISE EXCEPTION 'Login name is required.'; END IF;
  IF login_taken(P_LoginName, NULL) THEN RAISE EXCEPTION 'Login name % is already taken.', P_LoginName; END IF;
  RETURN QUERY INSERT INTO contact (refclient, contactname, firstname, lastname, phoneno, email, login, password)
    VALUES (P_RefClient, concat_ws(' ', P_FirstName, P_LastName), P_FirstName, P_LastName, P_Phone, P_Email, P_LoginName, P_Password)
    RETURNING id;
END $$;

CREATE FUNCTION CustomerAPI_Passenger_I(P_Email text DEFAULT NULL, P_FirstName text DEFAULT NULL, P_LastName text DEFAULT NULL,
  P_Phone text DEFAULT NULL, P_RefContact bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  INSERT INTO passenger (refclient, refcontact, firstname, lastname, phoneno, email)
  VALUES (P_RefClient, P_RefContact, P_FirstName, P_LastName, P_Phone, P_Email) RETURNING id $$;

-- App registration: the contact whose login and password match under the key's client (0 when none).
CREATE FUNCTION CustomerAPI_ValidateApp_S(P_Login text DEFAULT NULL, P_Password text DEFAULT NULL, P_AppName text DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT coalesce((SELECT min(id) FROM contact WHERE refclient = v_client AND upper(login) = upper(P_Login)
    AND password = P_Password AND isactive), 0);
END $$;

CREATE FUNCTION CustomerAPI_AppInfo_I(P_RefContact bigint DEFAULT NULL, P_AppName text DEFAULT NULL, P_AppId text DEFAULT NULL,
  P_AppKey text DEFAULT NULL)
RETURNS TABLE ("P_ResultAppId" text, "P_ResultAppKey" text) LANGUAGE sql AS $$
  INSERT INTO appinfo (refcontact, appname, appid, appkey) VALUES (P_RefContact, P_AppName, P_AppId, P_AppKey)
  RETURNING appid, appkey $$;

-- An account holder's sign-in: a contact of the account (the key's client) with this password.
CREATE FUNCTION CustomerAPI_AccountLogin_S(P_AccountNumber text DEFAULT NULL, P_Password text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "ClientId" bigint, "PhoneNo" text, "MobileNo" text, "Email" text, "ContactName" text, "Login" text,
  "FirstName" text, "LastName" text, "DateOfBirth" timestamp, "AccountType" text)
LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT c.id, cl.id, c.phoneno, c.mobileno, c.email, c.contactname, c.login, c.firstname, c.lastname,
      c.dateofbirth, c.accounttype
    FROM contact c JOIN client cl ON cl.id = c.refclient
    WHERE cl.id = v_client AND cl.accountno = P_AccountNumber AND c.password = P_Password AND c.isactive AND cl.isactive
    ORDER BY c.id LIMIT 1;
END $$;

-- The contact's own passenger (the first one linked to it).
CREATE FUNCTION contact_passenger(p_contact bigint) RETURNS bigint LANGUAGE sql STABLE AS $$
  SELECT min(id) FROM passenger WHERE refcontact = p_contact $$;

-- The active saved addresses of a passenger as "[3,7]".
CREATE FUNCTION passenger_address_ids(p_passenger bigint) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT '[' || string_agg(id::text, ',' ORDER BY id) || ']' FROM passengeraddress WHERE refpassenger = p_passenger AND isactive $$;

CREATE FUNCTION CustomerAPI_GetUserProfile_S(P_UserId text DEFAULT NULL)
RETURNS TABLE ("UserId" text, "PassengerId" text, "Email" text, "FirstName" text, "LastName" text, "MiddleName" text,
  "Phone" text, "PaymentMethod" text, "Cards" text, "Addresses" text)
LANGUAGE sql STABLE AS $$
  SELECT c.id::text, contact_passenger(c.id)::text, c.email, c.firstname, c.lastname, NULL::text, coalesce(c.mobileno, c.phoneno),
         NULL::text, NULL::text, passenger_address_ids(contact_passenger(c.id))
  FROM contact c WHERE c.id::text = trim(P_UserId) $$;

-- Profile edit: the contact of the key's client; its id and client come back (0 when there is none).
CREATE FUNCTION CustomerAPI_UserDetails_U(P_Id bigint DEFAULT NULL, P_FirstName text DEFAULT NULL, P_LastName text DEFAULT NULL,
  P_PhoneNo text DEFAULT NULL, P_Email text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint, "P_ResultRefClient" bigint) LANGUAGE plpgsql AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey); v_id bigint;
BEGIN
  UPDATE contact SET firstname = P_FirstName, lastname = P_LastName, contactname = concat_ws(' ', P_FirstName, P_LastName),
      phoneno = P_PhoneNo, email = P_Email
    WHERE id = P_Id AND refclient = v_client RETURNING id INTO v_id;
  RETURN QUERY SELECT coalesce(v_id, 0), CASE WHEN v_id IS NULL THEN 0 ELSE v_client END;
END $$;

CREATE FUNCTION CustomerAPI_Passenger_U(P_Email text DEFAULT NULL, P_FirstName text DEFAULT NULL, P_LastName text DEFAULT NULL,
  P_Phone text DEFAULT NULL, P_RefContact bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  WITH u AS (UPDATE passenger SET email = P_Email, firstname = P_FirstName, lastname = P_LastName, phoneno = P_Phone
             WHERE refcontact = P_RefContact AND refclient = P_RefClient RETURNING id)
  SELECT count(*) FROM u $$;

-- Closing an account: the contact is made inactive; its id comes back (0 when there is none).
CREATE FUNCTION CustomerAPI_CancelUser_U(P_UserId bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  WITH u AS (UPDATE contact SET isactive = false WHERE id = P_UserId RETURNING id)
  SELECT coalesce((SELECT id FROM u), 0) $$;

-- The active passengers linked to a contact of the key's client, with their saved address ids.
CREATE FUNCTION CustomerAPI_GetPassenger_S(P_ContactId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("PassengerId" bigint, "FirstName" text, "LastName" text, "Phone" text, "Email" text, "AddressIds" text)
LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT p.id, p.firstname, p.lastname, p.phoneno, p.email, passenger_address_ids(p.id)
    FROM passenger p WHERE p.refcontact = P_ContactId AND p.refclient = v_client AND p.isactive ORDER BY p.id;
END $$;

-- One page of an account's passengers, for a contact of that account; TotalCount counts all pages.
CREATE FUNCTION CustomerAPI_PassengersByClient_S(P_RefClient bigint DEFAULT NULL, P_ContactId bigint DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL, P_PageNumber integer DEFAULT NULL, P_PageSize integer DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "RefClient" bigint, "IsActive" boolean, "IsPermanent" boolean, "RefContactTitle" bigint,
  "FirstName" text, "LastName" text, "Email" text, "PhoneNo" text, "StartDate" timestamp, "RefChauffer" bigint,
  "RefVehicleType" bigint, "Code" text, "TotalCount" bigint)
LANGUAGE plpgsql STABLE AS $$
BEGIN
  IF apikey_client(P_BookingApiKey) <> P_RefClient THEN RAISE EXCEPTION 'Invalid API key.'; END IF;
  RETURN QUERY SELECT p.id, p.refclient, p.isactive, p.ispermanent, p.refcontacttitle, p.firstname, p.lastname, p.email,
      p.phoneno, p.startdate, p.refchauffeur, p.refvehicletype, p.code, count(*) OVER ()
    FROM passenger p
    WHERE p.refclient = P_RefClient AND EXISTS (SELECT 1 FROM contact c WHERE c.id = P_ContactId AND c.refclient = P_RefClient)
    ORDER BY p.lastname, p.firstname, p.id
    OFFSET (P_PageNumber - 1) * P_PageSize LIMIT P_PageSize;
END $$;

-- Add (no id) or edit a client's passenger. The preferred chauffeur and vehicle type arrive as text.
CREATE FUNCTION BookingAPI_Passenger_IU(P_Id bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_RefVehicleType text DEFAULT NULL,
  P_RefChauffeur text DEFAULT NULL, P_RefContactTitle bigint DEFAULT NULL, P_Code text DEFAULT NULL, P_StartDate timestamp DEFAULT NULL,
  P_IsActive boolean DEFAULT NULL, P_FirstName text DEFAULT NULL, P_LastName text DEFAULT NULL, P_IsPermanent boolean DEFAULT NULL,
  P_PhoneNo text DEFAULT NULL, P_Email text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  IF coalesce(P_Id, 0) <= 0 THEN
    INSERT INTO passenger (refclient, refvehicletype, refchauffeur, refcontacttitle, code, startdate, isactive, firstname, lastname,
        ispermanent, phoneno, email)
      VALUES (P_RefClient, nullif(trim(P_RefVehicleType), '')::bigint, nullif(trim(P_RefChauffeur), '')::bigint, P_RefContactTitle,
        P_Code, P_StartDate, coalesce(P_IsActive, true), P_FirstName, P_LastName, coalesce(P_IsPermanent, false), P_PhoneNo, P_Email)
      RETURNING id INTO v_id;
  ELSE
    UPDATE passenger SET refclient = P_RefClient, refvehicletype = nullif(trim(P_RefVehicleType), '')::bigint,
        refchauffeur = nullif(trim(P_RefChauffeur), '')::bigint, refcontacttitle = P_RefContactTitle, code = P_Code,
        startdate = P_StartDate, isactive = coalesce(P_IsActive, isactive), firstname = P_FirstName, lastname = P_LastName,
        ispermanent = coalesce(P_IsPermanent, ispermanent), phoneno = P_PhoneNo, email = P_Email
      WHERE id = P_Id RETURNING id INTO v_id;
    IF v_id IS NULL THEN RAISE EXCEPTION 'Passenger % does not exist.', P_Id; END IF;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- Add, edit or delete (make inactive) a saved address of a passenger of the key's client, by P_Action.
CREATE FUNCTION CustomerAPI_Address_IU(P_Id bigint DEFAULT NULL, P_ContactId bigint DEFAULT NULL, P_PassengerId bigint DEFAULT NULL,
  P_Address text DEFAULT NULL, P_SuburbId bigint DEFAULT NULL, P_Postcode text DEFAULT NULL, P_StateId bigint DEFAULT NULL,
  P_Description text DEFAULT NULL, P_Action text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey); v_id bigint;
BEGIN
  CASE upper(trim(P_Action))
    WHEN 'ADD' THEN
      IF P_PassengerId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM passenger WHERE id = P_PassengerId AND refclient = v_client) THEN
        RAISE EXCEPTION 'Passenger % does not exist.', P_PassengerId;
      END IF;
      INSERT INTO passengeraddress (refpassenger, refclient, refcontact, refsuburb, refstate, postcode, addressdescription, addressline)
        VALUES (P_PassengerId, v_client, P_ContactId, nullif(P_SuburbId, 0), nullif(P_StateId, 0), P_Postcode, P_Description, P_Address)
        RETURNING id INTO v_id;
    WHEN 'EDIT' THEN
      UPDATE passengeraddress SET refsuburb = nullif(P_SuburbId, 0), refstate = nullif(P_StateId, 0), postcode = P_Postcode,
          addressdescription = P_Description, addressline = P_Address
        WHERE id = P_Id AND refclient = v_client AND isactive RETURNING id INTO v_id;
    WHEN 'DELETE' THEN
      UPDATE passengeraddress SET isactive = false WHERE id = P_Id AND refclient = v_client AND isactive RETURNING id INTO v_id;
    ELSE
      RAISE EXCEPTION 'Unknown action %: use Add, Edit or Delete.', P_Action;
  END CASE;
  IF v_id IS NULL THEN RAISE EXCEPTION 'Address % does not exist.', P_Id; END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- Active saved addresses by a "3~7~" list of ids.
CREATE FUNCTION CustomerAPI_GetPassengerAdd_S(P_PassAddIdDelimitedList text DEFAULT NULL)
RETURNS TABLE ("AddressId" bigint, "UserId" bigint, "PassengerId" bigint, "Address" text, "SuburbId" bigint, "Postcode" text,
  "StateId" bigint, "Description" text)
LANGUAGE sql STABLE AS $$
  SELECT id, refcontact, refpassenger, addressline, coalesce(refsuburb, 0), postcode, coalesce(refstate, 0), addressdescription
  FROM passengeraddress
  WHERE isactive AND id::text = ANY (string_to_array(trim(both '~' FROM P_PassAddIdDelimitedList), '~'))
  ORDER BY id $$;

-- The active saved addresses of a passenger of the key's client (one of them when P_Id is given).
CREATE FUNCTION BookingApi_PassengerAddress_S(P_Id bigint DEFAULT NULL, P_PassengerId bigint DEFAULT NULL, P_BookingAPIKey text DEFAULT NULL)
RETURNS TABLE ("Id" integer, "RefPassenger" integer, "RefClient" integer, "AddressDescription" text, "AddressLine" text,
  "RefSuburb" integer, "PostCode" text, "RefState" integer, "RefCountry" integer)
LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingAPIKey);
BEGIN
  RETURN QUERY SELECT a.id::integer, a.refpassenger::integer, p.refclient::integer, a.addressdescription, a.addressline,
      coalesce(a.refsuburb, 0)::integer, coalesce(a.postcode, s.postcode), coalesce(a.refstate, s.refstate, 0)::integer,
      coalesce(st.refcountry, 0)::integer
    FROM passengeraddress a JOIN passenger p ON p.id = a.refpassenger
      LEFT JOIN suburb s ON s.id = a.refsuburb LEFT JOIN state st ON st.id = coalesce(a.refstate, s.refstate)
    WHERE a.refpassenger = P_PassengerId AND p.refclient = v_client AND a.isactive AND (P_Id IS NULL OR a.id = P_Id)
    ORDER BY a.id;
END $$;

-- Add (no id) or edit a passenger's saved address; postcode and state come from the suburb.
CREATE FUNCTION BookingApi_PassengerAddress_IU(P_Id bigint DEFAULT NULL, P_RefPassenger bigint DEFAULT NULL, P_RefSuburb bigint DEFAULT NULL,
  P_AddressDescription text DEFAULT NULL, P_AddressLine text DEFAULT NULL, P_IsActive boolean DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  IF NOT EXISTS (SELECT 1 FROM passenger WHERE id = P_RefPassenger) THEN
    RAISE EXCEPTION 'Passenger % does not exist.', P_RefPassenger;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM suburb WHERE id = P_RefSuburb) THEN RAISE EXCEPTION 'Suburb % does not exist.', P_RefSuburb; END IF;
  IF coalesce(P_Id, 0) <= 0 THEN
    INSERT INTO passengeraddress (refpassenger, refclient, refcontact, refsuburb, refstate, postcode, addressdescription, addressline, isactive)
      SELECT p.id, p.refclient, p.refcontact, s.id, s.refstate, s.postcode, P_AddressDescription, P_AddressLine, coalesce(P_IsActive, true)
      FROM passenger p, suburb s WHERE p.id = P_RefPassenger AND s.id = P_RefSuburb
      RETURNING id INTO v_id;
  ELSE
    UPDATE passengeraddress a SET refsuburb = s.id, refstate = s.refstate, postcode = s.postcode,
        addressdescription = P_AddressDescription, addressline = P_AddressLine, isactive = coalesce(P_IsActive, a.isactive)
      FROM suburb s WHERE s.id = P_RefSuburb AND a.id = P_Id AND a.refpassenger = P_RefPassenger
      RETURNING a.id INTO v_id;
    IF v_id IS NULL THEN RAISE EXCEPTION 'Address % of passenger % does not exist.', P_Id, P_RefPassenger; END IF;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- A client account of the key's own client (no row for another client).
CREATE FUNCTION CustomerAPI_ClientAccountDetails_S(P_ClientId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Code" text, "Description" text, "DefaultContactName" text, "DefaultContactPhone" text,
  "DefaultContactEmail" text, "PostCode" text, "State" text, "ClientSpecialInstructions" text)
LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT id, code, description, defaultcontactname, defaultcontactphone, defaultcontactemail, postcode, state,
      clientspecialinstructions
    FROM client WHERE id = P_ClientId AND id = v_client;
END $$;

-- The contacts of the key's own client, without their passwords.
CREATE FUNCTION CustomerAPI_ClientContact_S(P_ClientId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "RefContactTitle" bigint, "RefClient" bigint, "RefContactRole" bigint, "ContactName" text,
  "FirstName" text, "LastName" text, "PhoneNo" text, "MobileNo" text, "Email" text, "FascimileNo" text, "Login" text,
  "IsActive" boolean, "BillingFlag" boolean, "IsRegular" boolean)
LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT c.id, c.refcontacttitle, c.refclient, c.refcontactrole, c.contactname, c.firstname, c.lastname, c.phoneno,
      c.mobileno, c.email, c.fascimileno, c.login, c.isactive, c.billingflag, c.isregular
    FROM contact c WHERE c.refclient = P_ClientId AND c.refclient = v_client ORDER BY c.id;
END $$;

-- Add (no id) or edit a client contact; a NULL password keeps the stored one.
CREATE FUNCTION CustomerAPI_ClientContact_IU(P_Id bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_RefContactTitle bigint DEFAULT NULL,
  P_RefContactRole bigint DEFAULT NULL, P_FirstName text DEFAULT NULL, P_LastName text DEFAULT NULL, P_ContactName text DEFAULT NULL,
  P_Login text DEFAULT NULL, P_Password text DEFAULT NULL, P_PhoneNo text DEFAULT NULL, P_MobileNo text DEFAULT NULL,
  P_Email text DEFAULT NULL, P_FascimileNo text DEFAULT NULL, P_BillingFlag boolean DEFAULT NULL, P_IsRegular boolean DEFAULT NULL,
  P_IsActive boolean DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  IF coalesce(P_Login, '') <> '' AND login_taken(P_Login, P_Id) THEN RAISE EXCEPTION 'Login name % is already taken.', P_Login; END IF;
  IF coalesce(P_Id, 0) <= 0 THEN
    INSERT INTO contact (refclient, refcontacttitle, refcontactrole, firstname, lastname, contactname, login, password, phoneno,
        mobileno, email, fascimileno, billingflag, isregular, isactive)
      VALUES (P_RefClient, P_RefContactTitle, P_RefContactRole, P_FirstName, P_LastName, P_ContactName, P_Login, P_Password,
        P_PhoneNo, P_MobileNo, P_Email, P_FascimileNo, coalesce(P_BillingFlag, false), coalesce(P_IsRegular, false),
        coalesce(P_IsActive, true))
      RETURNING id INTO v_id;
  ELSE
    UPDATE contact SET refclient = P_RefClient, refcontacttitle = P_RefContactTitle, refcontactrole = P_RefContactRole,
        firstname = P_FirstName, lastname = P_LastName, contactname = P_ContactName, login = P_Login,
        password = coalesce(P_Password, password), phoneno = P_PhoneNo, mobileno = P_MobileNo, email = P_Email,
        fascimileno = P_FascimileNo, billingflag = coalesce(P_BillingFlag, billingflag), isregular = coalesce(P_IsRegular, isregular),
        isactive = coalesce(P_IsActive, isactive)
      WHERE id = P_Id RETURNING id INTO v_id;
    IF v_id IS NULL THEN RAISE EXCEPTION 'Contact % does not exist.', P_Id; END IF;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;
