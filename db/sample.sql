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
-- Sydney's payment-gateway merchant; id and password encrypted with the EncryptionKey of src/Web.config
-- (api/Merchant answers DEMO-MERCHANT-7 / gateway-pass).
INSERT INTO merchant (refport, brandid, merchantid, password, merchanturi) VALUES (1, 3,
  'ksjyERLO3Yjo7fwVHlVr76tuPTwkHfdvASGHvSS00BA=', 'yXUMX3SXF7JbUn9LSy4CT3hkF2ZVhDRvI1T4z+4JCVE=', 'https://gateway.example/pay');
