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
-- Quotes: the maps helpers' stand-ins (stubs/Services on its default port), two suburbs of Sydney
-- with the distance between them, two vehicle types with their rates, a locality with a sundry and
-- a fixed parking charge.
INSERT INTO parameters (name, value) VALUES ('HEREMAP.REVERSEGEOCODE', 'http://127.0.0.1:8090/geocode'),
  ('HEREMAP.TOLLAPI', 'http://127.0.0.1:8090/toll'), ('HEREMAP.APIKEY', 'demo-maps-key');
INSERT INTO state (code, description) VALUES ('NSW', 'New South Wales');
INSERT INTO suburb (description, postcode, refstate, refport)
  SELECT v.d, v.p, (SELECT max(id) FROM state WHERE code = 'NSW'), 1 FROM (VALUES ('Mascot', '2020'), ('Sydney', '2000')) v(d, p);
INSERT INTO suburbdistance SELECT a.id, b.id, 9 FROM suburb a, suburb b WHERE a.description = 'Mascot' AND b.description = 'Sydney';
INSERT INTO vehicletype (code, description, seatcapacity, tollvehicletype, maxbaggage, maxspace)
  VALUES ('SED', 'Sedan', 3, 'car', '2 large', 'boot'), ('VAN', 'People mover', 7, 'truck', '6 large', 'rear');
INSERT INTO portvehicletype SELECT 1, id FROM vehicletype WHERE code IN ('SED', 'VAN');
INSERT INTO quoterate (refport, refvehicletype, ratetype, basefare, perkm, perstop, perhour, minimumhours, levy)
  SELECT 1, id, 'Standard', v.b, v.k, 10, v.h, 2, 5.5 FROM vehicletype JOIN (VALUES ('SED', 50, 2.5, 80), ('VAN', 70, 3.2, 110)) v(c, b, k, h) ON code = v.c;
INSERT INTO facility (code, description, refsuburb, refport) SELECT 'SYDAIR', 'Sydney Airport', id, 1 FROM suburb WHERE description = 'Mascot';
INSERT INTO sundry (code, description, amount, reffacility) SELECT 'PARK', 'Airport parking', 12.5, id FROM facility WHERE code = 'SYDAIR';
INSERT INTO fixedparkingcharge (refclient, reffacility, refvehicletype, amount)
  SELECT 1, f.id, v.id, 15 FROM facility f, vehicletype v WHERE f.code = 'SYDAIR' AND v.code = 'SED';
