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
-- Password-reset mail settings: the stand-in SMTP receiver of scripts/start.sh (CBAPI_SMTP, 2525 by
-- default) and the web site's address that the reset links lead to.
INSERT INTO parameters (name, value) VALUES
  ('BOOKING.SENDERADDRESS', 'bookings@example.com'), ('BOOKING.EMAILSUPPLIERLOGIN', 'mailer'),
  ('BOOKING.EMAILSUPPLIERPASSWORD', 'mailer-secret'), ('BOOKING.EMAILSUPPLIERUSESSL', 'false'),
  ('BOOKING.EMAILSUPPLIERPORT', '2525'), ('BOOKING.EMAILSUPPLIERSMTP', '127.0.0.1'),
  ('CUSTOMERAPI.FORGOTPSWDURI', 'https://booking.example.com/customer');
