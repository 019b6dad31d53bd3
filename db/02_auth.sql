-- The start and the three token providers.
CREATE FUNCTION UserId_S(P_Login text DEFAULT NULL) RETURNS TABLE ("Id" bigint) LANGUAGE sql STABLE AS $$
  SELECT id FROM appuser WHERE login = P_Login AND isactive $$;

-- A client contact with its client, as the user providers read it.
CREATE VIEW identityuser AS
  SELECT c.id AS "Id", c.login AS "Login", c.firstname AS "FirstName", c.lastname AS "LastName",
         CASE WHEN c.isactive AND cl.isactive THEN 1 ELSE 0 END AS "IsActive", cl.bookingapikey AS "BookingApiKey",
         cl.id AS "Refclient", (SELECT min(id) FROM appuser) AS "RefUser", NULL::bigint AS "RefSupplier",
         cl.accountno AS "AccountNumber", c.email AS "Email", r.description AS "Role", c.password
  FROM contact c JOIN client cl ON cl.id = c.refclient LEFT JOIN contactrole r ON r.id = c.refcontactrole;

CREATE FUNCTION CustomerAPI_ValidateUser_S(P_Login text DEFAULT NULL, P_Password text DEFAULT NULL, P_BookingApikey text DEFAULT NULL)
RETURNS SETOF identityuser LANGUAGE sql STABLE AS $$
  SELECT * FROM identityuser
  WHERE upper("Login") = upper(P_Login) AND password = P_Password
    AND (coalesce(P_BookingApikey, '') = '' OR "BookingApiKey" = P_BookingApikey) $$;

CREATE FUNCTION CustomerAPI_ValidateAppSecretUser_S(P_Username text DEFAULT NULL, P_AppId text DEFAULT NULL,
  P_AppKey text DEFAULT NULL, P_BookingApikey text DEFAULT NULL)
RETURNS SETOF identityuser LANGUAGE sql STABLE AS $$
  SELECT u.* FROM identityuser u JOIN appinfo a ON a.refcontact = u."Id"
  WHERE upper(u."Login") = upper(P_Username) AND a.appid = P_AppId AND a.appkey = P_AppKey
    AND (coalesce(P_BookingApikey, '') = '' OR u."BookingApiKey" = P_BookingApikey) $$;

CREATE FUNCTION CustomerAPI_ValidateAppUser_S(P_AppId text DEFAULT NULL, P_AppKey text DEFAULT NULL, P_BookingApikey text DEFAULT NULL)
RETURNS TABLE ("Id" bigint) LANGUAGE sql STABLE AS $$
  SELECT a.id FROM appinfo a JOIN contact c ON c.id = a.refcontact JOIN client cl ON cl.id = c.refclient
  WHERE a.appid = P_AppId AND a.appkey = P_AppKey AND (coalesce(P_BookingApikey, '') = '' OR cl.bookingapikey = P_BookingApikey) $$;

CREATE FUNCTION CustomerAPI_ValidateAccountUser_S(P_UserName text DEFAULT NULL, P_Password text DEFAULT NULL, P_AccountNumber text DEFAULT NULL)
RETURNS TABLE ("ClientId" bigint, "Code" text, "AccountNumber" text, "PhoneNo" text, "MobileNo" text, "Email" text,
  "ContactName" text, "Login" text, "FirstName" text, "LastName" text, "DateOfBirth" timestamp, "IsActive" integer,
  "Description" text, "RefPort" bigint, "RefContact" bigint, "BookingApiKey" text, "RefContactRole" bigint)
LANGUAGE sql STABLE AS $$
  SELECT cl.id, cl.code, cl.accountno, c.phoneno, c.mobileno, c.email, c.contactname, c.login, c.firstname, c.lastname,
         c.dateofbirth, CASE WHEN c.isactive AND cl.isactive THEN 1 ELSE 0 END, cl.description, cl.refport, c.id,
         cl.bookingapikey, c.refcontactrole
  FROM contact c JOIN client cl ON cl.id = c.refclient
  WHERE upper(c.login) = upper(P_UserName) AND c.password = P_Password AND cl.accountno = P_AccountNumber $$;

CREATE FUNCTION BookingAPI_Port_S() RETURNS TABLE ("Id" bigint, "Description" text, "Code" text, "EtgFlag" boolean)
LANGUAGE sql STABLE AS $$ SELECT id, description, code, etgflag FROM port ORDER BY id $$;
