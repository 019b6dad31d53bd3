-- Password-reset mails: who the address belongs to. The mail settings are rows of the parameters
-- table (db/sample.sql), read through CustomerAPI_Parameters_S.

-- The contact with this email (ignoring case) under the client: its passenger and whether the
-- account is active. No row when there is none. A key, when given, must be the client's.
CREATE FUNCTION CustomerAPI_VerifyContactEmail_S(P_Email text DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("PassengerId" bigint, "IsActive" boolean) LANGUAGE sql STABLE AS $$
  SELECT contact_passenger(c.id), c.isactive AND cl.isactive
  FROM contact c JOIN client cl ON cl.id = c.refclient
  WHERE cl.id = P_RefClient AND upper(c.email) = upper(trim(P_Email))
    AND (coalesce(P_BookingApiKey, '') = '' OR cl.bookingapikey = P_BookingApiKey)
  ORDER BY c.isactive DESC, c.id LIMIT 1 $$;

-- Whether the email is the account's default contact email or one of its contacts' emails, with
-- the account's client id. No row for an unknown account number.
CREATE FUNCTION CustomerAPI_VerifyClientEmail_S(P_Email text DEFAULT NULL, P_AccountNumber text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("IsEmailExist" boolean, "ClientId" bigint) LANGUAGE sql STABLE AS $$
  SELECT coalesce(upper(cl.defaultcontactemail) = upper(trim(P_Email)), false)
           OR EXISTS (SELECT 1 FROM contact c WHERE c.refclient = cl.id AND upper(c.email) = upper(trim(P_Email))),
         cl.id
  FROM client cl
  WHERE cl.accountno = P_AccountNumber AND (coalesce(P_BookingApiKey, '') = '' OR cl.bookingapikey = P_BookingApiKey) $$;
