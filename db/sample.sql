-- Rows to try the program with by hand (the README's examples use them). Tests make their own.
-- The stored passwords are the hashes the token providers compute for "Secret123".
INSERT INTO appuser (login) VALUES ('CUSTOMERAPI');
INSERT INTO port (code, description, etgflag, timezone, utcoffset) VALUES
  ('SYD', 'Sydney', false, 'AUS Eastern Standard Time', '+10:00'),
  ('MEL', 'Melbourne', true, 'AUS Eastern Standard Time', '+10:00');
INSERT INTO contactrole (description) VALUES ('Booker');
INSERT INTO client (code, description, accountno, bookingapikey, refport, defaultcontactname)
  VALUES ('DEMO', 'Demo Client', 'ACC100', 'demo-booking-key', 1, 'Dana Demo');
INSERT INTO contact (refclient, refcontactrole, contactname, firstname, lastname, email, login, password)
  VALUES (1, 1, 'Dana Demo', 'Dana', 'Demo', 'dana@example.com', 'dana', '08d5e584d2c2510570a83ffc818dc1a4fb83024d'),
         (1, 1, 'Alex Account', 'Alex', 'Account', 'alex@example.com', 'alex', '08d5e584d2c2510570a83ffc818dc1a4fb83024d');
INSERT INTO appinfo (refcontact, appname, appid, appkey) VALUES (1, 'Demo app', 'demo-app', 'demo-app-key');
-- Lookups (db/10_lookups.sql): a few list rows, suburbs with distances, a facility with a flight, a voucher.
INSERT INTO country (code, description) VALUES ('AU', 'Australia');
INSERT INTO state (code, description, refcountry) VALUES ('NSW', 'New South Wales', 1), ('VIC', 'Victoria', 1);
INSERT INTO suburb (description, postcode, refstate, refport, latitude, longitude) VALUES
  ('Mascot', '2020', 1, 1, -33.93, 151.19), ('Marrickville', '2204', 1, 1, -33.91, 151.15), ('Bondi', '2026', 1, 1, -33.89, 151.27);
INSERT INTO suburbdistance VALUES (1, 2, 6), (2, 3, 14);
INSERT INTO vehicletype (code, description, seatcapacity) VALUES ('SED', 'Sedan', 4), ('VAN', 'Van', 10);
INSERT INTO portvehicletype VALUES (1, 1), (1, 2), (2, 1);
INSERT INTO facility (code, description, addressdescription, addressline, instruction, refsuburb, refport)
  VALUES ('SYDT1', 'Sydney International', 'Terminal 1', 'Airport Drive', 'Meet at door A', 1, 1);
INSERT INTO flight (flightno, instruction, reffacility) VALUES ('QF1', 'Arrivals hall', 1);
INSERT INTO voucher (code, vouchervalue, issingleuse, expirydate) VALUES ('SAVE10', 10, true, '2030-12-31');
INSERT INTO costcenter (refclient, description) VALUES (1, 'Sales'), (1, 'Operations');
-- Sydney's payment-gateway merchant; id and password encrypted with the EncryptionKey of src/Web.config
-- (api/Merchant answers DEMO-MERCHANT-7 / gateway-pass).
INSERT INTO merchant (refport, brandid, merchantid, password, merchanturi) VALUES (1, 3,
  'ksjyERLO3Yjo7fwVHlVr76tuPTwkHfdvASGHvSS00BA=', 'yXUMX3SXF7JbUn9LSy4CT3hkF2ZVhDRvI1T4z+4JCVE=', 'https://gateway.example/pay');
-- Quotes: the maps helpers' stand-ins (stubs/Services on its default port), a suburb of Sydney
-- with its distance from Mascot, the toll groups and rates of the two vehicle types, a locality with a sundry and
-- a fixed parking charge.
INSERT INTO parameters (name, value) VALUES ('HEREMAP.REVERSEGEOCODE', 'http://127.0.0.1:8090/geocode'),
  ('HEREMAP.TOLLAPI', 'http://127.0.0.1:8090/toll'), ('HEREMAP.APIKEY', 'demo-maps-key');
INSERT INTO suburb (description, postcode, refstate, refport)
  SELECT 'Sydney', '2000', (SELECT max(id) FROM state WHERE code = 'NSW'), 1;
INSERT INTO suburbdistance SELECT a.id, b.id, 9 FROM suburb a, suburb b WHERE a.description = 'Mascot' AND b.description = 'Sydney';
UPDATE vehicletype SET tollvehicletype = v.t, maxbaggage = v.b, maxspace = v.s
  FROM (VALUES ('SED', 'car', '2 large', 'boot'), ('VAN', 'truck', '6 large', 'rear')) v(c, t, b, s) WHERE code = v.c;
INSERT INTO quoterate (refport, refvehicletype, ratetype, basefare, perkm, perstop, perhour, minimumhours, levy)
  SELECT 1, id, 'Standard', v.b, v.k, 10, v.h, 2, 5.5 FROM vehicletype JOIN (VALUES ('SED', 50, 2.5, 80), ('VAN', 70, 3.2, 110)) v(c, b, k, h) ON code = v.c;
INSERT INTO facility (code, description, refsuburb, refport) SELECT 'SYDAIR', 'Sydney Airport', id, 1 FROM suburb WHERE description = 'Mascot';
INSERT INTO sundry (code, description, amount, reffacility) SELECT 'PARK', 'Airport parking', 12.5, id FROM facility WHERE code = 'SYDAIR';
INSERT INTO fixedparkingcharge (refclient, reffacility, refvehicletype, amount)
  SELECT 1, f.id, v.id, 15 FROM facility f, vehicletype v WHERE f.code = 'SYDAIR' AND v.code = 'SED';
-- Password-reset mail settings: the stand-in SMTP receiver of scripts/start.sh (CBAPI_SMTP, 2525 by
-- default) and the web site's address that the reset links lead to.
INSERT INTO parameters (name, value) VALUES
  ('BOOKING.SENDERADDRESS', 'bookings@example.com'), ('BOOKING.EMAILSUPPLIERLOGIN', 'mailer'),
  ('BOOKING.EMAILSUPPLIERPASSWORD', 'mailer-secret'), ('BOOKING.EMAILSUPPLIERUSESSL', 'false'),
  ('BOOKING.EMAILSUPPLIERPORT', '2525'), ('BOOKING.EMAILSUPPLIERSMTP', '127.0.0.1'),
  ('CUSTOMERAPI.FORGOTPSWDURI', 'https://booking.example.com/customer');
