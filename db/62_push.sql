-- Push messages: a contact's device subscription and the messages (inbox) sent to contacts.

CREATE TABLE pushnotification (id bigserial PRIMARY KEY, refcontact bigint NOT NULL REFERENCES contact,
  deviceinformation text, delimitedsubscriptionlevelids text, subscriptionstatus text, refuser bigint,
  modified timestamp NOT NULL DEFAULT localtimestamp);
CREATE TABLE pushnotificationmessage (id serial PRIMARY KEY, refcontact bigint REFERENCES contact, refmessagegroup bigint,
  title text, content text, refpushnotificationstatus bigint, refpushstatus bigint, publishdatetime timestamp NOT NULL,
  refbooking bigint REFERENCES booking, pushnotification boolean NOT NULL DEFAULT false, deviceinformation text,
  refuser bigint, created timestamp NOT NULL DEFAULT localtimestamp, modified timestamp NOT NULL DEFAULT localtimestamp);

-- A contact of the key's client; an unknown key or a contact of another client raises.
CREATE FUNCTION push_contact(p_contact bigint, p_key text) RETURNS bigint LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(p_key);
BEGIN
  IF NOT EXISTS (SELECT 1 FROM contact WHERE id = p_contact AND refclient = v_client) THEN
    RAISE EXCEPTION 'Invalid user id.';
  END IF;
  RETURN p_contact;
END $$;

-- A contact's device subscriptions, as the profile lists them (level names as "[a,b]").
CREATE FUNCTION CustomerAPI_GetPuNotification_S(P_UserId text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "UserId" bigint, "DeviceInformation" text, "SubscriptionLevels" text, "SubscriptionStatus" text)
LANGUAGE sql STABLE AS $$
  SELECT p.id, p.refcontact, p.deviceinformation,
         '[' || (SELECT string_agg(l.description, ',' ORDER BY l.id) FROM subscriptionlevel l
                 WHERE p.delimitedsubscriptionlevelids LIKE '%~' || l.id || '~%') || ']',
         p.subscriptionstatus
  FROM pushnotification p WHERE p.refcontact::text = trim(P_UserId) ORDER BY p.id $$;

-- Registers a contact's device, or updates the levels and status of a device already registered.
CREATE FUNCTION CustomerAPI_PushNotification_IU(P_RefContact bigint DEFAULT NULL, P_DeviceInformation text DEFAULT NULL,
  P_DelimitedSubscriptionLevelIds text DEFAULT NULL, P_SubscriptionStatus text DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_id bigint;
BEGIN
  PERFORM push_contact(P_RefContact, P_BookingApiKey);
  UPDATE pushnotification SET delimitedsubscriptionlevelids = P_DelimitedSubscriptionLevelIds,
         subscriptionstatus = P_SubscriptionStatus, refuser = P_RefUser, modified = localtimestamp
   WHERE refcontact = P_RefContact AND deviceinformation IS NOT DISTINCT FROM P_DeviceInformation RETURNING id INTO v_id;
  IF v_id IS NULL THEN
    INSERT INTO pushnotification (refcontact, deviceinformation, delimitedsubscriptionlevelids, subscriptionstatus, refuser)
    VALUES (P_RefContact, P_DeviceInformation, P_DelimitedSubscriptionLevelIds, P_SubscriptionStatus, P_RefUser)
    RETURNING id INTO v_id;
  END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- A new message, to a contact of the key's client (UserId 0: to no one in particular).
CREATE FUNCTION CustomerAPI_PushNotificationMessage_I(P_Id bigint DEFAULT NULL, P_RefMessageGroup bigint DEFAULT NULL,
  P_Content text DEFAULT NULL, P_RefPushNotificationStatus bigint DEFAULT NULL, P_Title text DEFAULT NULL,
  P_RefContact bigint DEFAULT NULL, P_PublishDateTime timestamp DEFAULT NULL, P_RefBooking bigint DEFAULT NULL,
  P_PushNotification boolean DEFAULT NULL, P_DeviceInformation text DEFAULT NULL, P_RefPushStatus bigint DEFAULT NULL,
  P_RefUser bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_contact bigint := nullif(P_RefContact, 0);
BEGIN
  PERFORM apikey_client(P_BookingApiKey);
  IF v_contact IS NOT NULL THEN PERFORM push_contact(v_contact, P_BookingApiKey); END IF;
  RETURN QUERY INSERT INTO pushnotificationmessage (refcontact, refmessagegroup, title, content, refpushnotificationstatus,
      refpushstatus, publishdatetime, refbooking, pushnotification, deviceinformation, refuser)
    VALUES (v_contact, P_RefMessageGroup, P_Title, P_Content, P_RefPushNotificationStatus, P_RefPushStatus,
      coalesce(P_PublishDateTime, localtimestamp), P_RefBooking, coalesce(P_PushNotification, false), P_DeviceInformation,
      P_RefUser)
    RETURNING id::bigint;
END $$;

-- Changes a message's statuses (a status not sent keeps the stored one) and returns the stored
-- message; an unknown id returns no row.
CREATE FUNCTION CustomerAPI_PushNotificationMessage_U(P_Id bigint DEFAULT NULL, P_RefPushNotificationStatus bigint DEFAULT NULL,
  P_RefPushStatus bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_ResultMessageId" bigint, "P_ResultRefMessageGroup" bigint, "P_ResultContent" text,
  "P_ResultRefPNStatus" bigint, "P_ResultRefPushStatus" bigint)
LANGUAGE sql AS $$
  UPDATE pushnotificationmessage SET refpushnotificationstatus = coalesce(P_RefPushNotificationStatus, refpushnotificationstatus),
         refpushstatus = coalesce(P_RefPushStatus, refpushstatus), refuser = P_RefUser, modified = localtimestamp
   WHERE id = P_Id
  RETURNING id::bigint, coalesce(refmessagegroup, 0), coalesce(content, ''), coalesce(refpushnotificationstatus, 0),
            coalesce(refpushstatus, 0) $$;

-- A contact's messages published since a day, newest first.
CREATE FUNCTION CustomerAPI_PushNotificationMessage_S(P_FromDate date DEFAULT NULL, P_UserId bigint DEFAULT NULL,
  P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "PublishDateTime" timestamp, "RefMessageGroup" bigint, "Title" text, "Content" text,
  "RefPushNotificationStatus" bigint, "RefPushStatus" bigint)
LANGUAGE plpgsql STABLE AS $$
BEGIN
  PERFORM push_contact(P_UserId, P_BookingApiKey);
  RETURN QUERY SELECT m.id::bigint, m.publishdatetime, m.refmessagegroup, m.title, m.content, m.refpushnotificationstatus,
         m.refpushstatus
  FROM pushnotificationmessage m WHERE m.refcontact = P_UserId AND m.publishdatetime >= P_FromDate
  ORDER BY m.publishdatetime DESC, m.id DESC;
END $$;

-- Every message published since a time.
CREATE FUNCTION CustomerAPI_GetAllNotificationMessage_S(P_FromDate timestamp DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "PublishDateTime" timestamp, "RefMessageGroup" bigint, "Title" text, "Content" text,
  "RefPushNotificationStatus" bigint, "RefPushStatus" bigint, "ContactId" bigint, "PushNotification" boolean,
  "BookingId" bigint, "DeviceInformation" text)
LANGUAGE sql STABLE AS $$
  SELECT m.id::bigint, m.publishdatetime, m.refmessagegroup, m.title, m.content, m.refpushnotificationstatus,
         m.refpushstatus, m.refcontact, m.pushnotification, m.refbooking, m.deviceinformation
  FROM pushnotificationmessage m WHERE m.publishdatetime >= P_FromDate ORDER BY m.publishdatetime, m.id $$;
