-- Tables shared by the procedures, in their plainest working form, and the reference rows that
-- the code's own constants name. Each procedure is a function in the files that follow.
CREATE TABLE appuser (id bigserial PRIMARY KEY, login text NOT NULL UNIQUE, isactive boolean NOT NULL DEFAULT true);

CREATE TABLE country (id bigserial PRIMARY KEY, code text, description text);
CREATE TABLE state (id bigserial PRIMARY KEY, code text, description text, refcountry bigint REFERENCES country);
CREATE TABLE port (id bigserial PRIMARY KEY, code text, description text, etgflag boolean NOT NULL DEFAULT false,
  timezone text, utcoffset text);
CREATE TABLE region (id bigserial PRIMARY KEY, code text, description text);
CREATE TABLE regionport (id bigserial PRIMARY KEY, refregion bigint REFERENCES region, refport bigint REFERENCES port,
  code text, description text);
CREATE TABLE suburb (id bigserial PRIMARY KEY, description text NOT NULL, postcode text, refstate bigint REFERENCES state,
  refport bigint REFERENCES port, latitude double precision, longitude double precision);
CREATE TABLE suburbdistance (fromsuburbid bigint REFERENCES suburb, tosuburbid bigint REFERENCES suburb, distance integer NOT NULL,
  PRIMARY KEY (fromsuburbid, tosuburbid));
CREATE TABLE facilitytype (id bigserial PRIMARY KEY, description text);
CREATE TABLE facility (id bigserial PRIMARY KEY, code text, description text, addressdescription text, addressline text,
  instruction text, refsuburb bigint REFERENCES suburb, refport bigint REFERENCES port, reffacilitytype bigint REFERENCES facilitytype);

CREATE TABLE vehicletype (id bigserial PRIMARY KEY, code text, description text, seatcapacity bigint,
  tollvehicletype text, maxbaggage text, maxspace text);
CREATE TABLE portvehicletype (refport bigint REFERENCES port, refvehicletype bigint REFERENCES vehicletype,
  PRIMARY KEY (refport, refvehicletype));
CREATE TABLE vehicle (id bigserial PRIMARY KEY, code text, regonumber text, refvehicletype bigint REFERENCES vehicletype,
  colour text, make text, model text, refport bigint REFERENCES port, trackerid text, isavailable boolean NOT NULL DEFAULT true,
  latitude double precision, longitude double precision, lastlocationupdate timestamp);
CREATE TABLE chauffeur (id bigserial PRIMARY KEY, code text, name text, mobilenumber text, licenseexpirydate timestamp,
  deviceid text, refport bigint REFERENCES port, refvehicle bigint REFERENCES vehicle, drivergpsurl text, isactive boolean NOT NULL DEFAULT true);
CREATE TABLE supplier (id bigserial PRIMARY KEY, code text, description text, vehicletypedelimitedids text, refport bigint REFERENCES port);

CREATE TABLE contacttitle (id bigserial PRIMARY KEY, code text, description text);
CREATE TABLE contactrole (id bigserial PRIMARY KEY, description text);
CREATE TABLE client (id bigserial PRIMARY KEY, code text, description text, accountno text UNIQUE, bookingapikey text UNIQUE,
  defaultcontactname text, defaultcontactphone text, defaultcontactemail text, postcode text, state text,
  clientspecialinstructions text, refport bigint REFERENCES port, isactive boolean NOT NULL DEFAULT true,
  isordernumberrequired boolean NOT NULL DEFAULT false, isinvoiceallowed boolean NOT NULL DEFAULT false);
CREATE TABLE contact (id bigserial PRIMARY KEY, refclient bigint REFERENCES client, refcontacttitle bigint REFERENCES contacttitle,
  refcontactrole bigint REFERENCES contactrole, contactname text, firstname text, lastname text, phoneno text, mobileno text,
  email text, fascimileno text, login text, password text, dateofbirth timestamp, description text, accounttype text,
  billingflag boolean NOT NULL DEFAULT false, isregular boolean NOT NULL DEFAULT false, isactive boolean NOT NULL DEFAULT true);
CREATE TABLE appinfo (id bigserial PRIMARY KEY, refcontact bigint REFERENCES contact, appname text, appid text UNIQUE, appkey text);
CREATE TABLE costcenter (id bigserial PRIMARY KEY, refclient bigint REFERENCES client, description text);

CREATE TABLE passenger (id bigserial PRIMARY KEY, refclient bigint REFERENCES client, refcontact bigint REFERENCES contact,
  refcontacttitle bigint REFERENCES contacttitle, refvehicletype bigint, refchauffeur bigint, refsensitivitylevel bigint,
  code text, startdate timestamp DEFAULT localtimestamp, firstname text, lastname text, phoneno text, email text,
  specialinstructions text, isactive boolean NOT NULL DEFAULT true, ispermanent boolean NOT NULL DEFAULT false);
CREATE TABLE passengeraddress (id bigserial PRIMARY KEY, refpassenger bigint REFERENCES passenger, refclient bigint,
  refcontact bigint, refsuburb bigint REFERENCES suburb, refstate bigint, postcode text, addressdescription text,
  addressline text, isactive boolean NOT NULL DEFAULT true);

CREATE TABLE bookingstatus (id bigint PRIMARY KEY, description text);
CREATE TABLE bookingtype (id bigint PRIMARY KEY, description text);
CREATE TABLE bookingpointtype (id bigint PRIMARY KEY, description text);
CREATE TABLE request (id bigserial PRIMARY KEY, code text, description text);
CREATE TABLE vouchertype (id bigserial PRIMARY KEY, description text);
CREATE TABLE voucher (id bigserial PRIMARY KEY, code text UNIQUE, refvouchertype bigint REFERENCES vouchertype,
  vouchervalue numeric NOT NULL, issingleuse boolean NOT NULL DEFAULT false, expirydate timestamp NOT NULL);

CREATE TABLE booking (id bigserial PRIMARY KEY, bookingnumber text, groupnumber text, refbookingtype bigint,
  refclient bigint REFERENCES client, accountno text, refport bigint, refvehicletyperequest bigint, refvehiclerequest bigint,
  refchauffeurrequest bigint, refchauffeur bigint, refvehicle bigint, refbookingstatus bigint, bookingstatusdate timestamp,
  refcontact bigint, refsupplier bigint, noofpax integer NOT NULL DEFAULT 0, bookingdate timestamp, noofbags integer,
  costoffload numeric, quotetoclient numeric NOT NULL DEFAULT 0, chauffeurinstructions text, dispatchinstructions text,
  admininstructions text, noofstops integer, clientinstructions text, checkedbaggage boolean NOT NULL DEFAULT false,
  refbookingsource bigint, emailtoclient boolean NOT NULL DEFAULT false, emailtopassenger boolean NOT NULL DEFAULT false,
  emailtosupplier boolean NOT NULL DEFAULT false, emailtoother boolean NOT NULL DEFAULT false, emailextra text,
  clientreferenceno text, clientreferenceno2 text, contactrequester text, contactrequesterphone text, contactrequesteremail text,
  refuser bigint, nooflegs integer NOT NULL DEFAULT 0, isquote boolean NOT NULL DEFAULT false, refchargestatus bigint,
  bookingpaxemail text, bookingpaxcontact text, refmodifieduser bigint, refcreditcard bigint, basecontractorcost numeric,
  driverpaystatus text, appointmentdate timestamp, refcreditcardtransactionstatus bigint, isimported boolean NOT NULL DEFAULT false,
  paxnamesign text, refsuburb bigint, refregionport bigint, refregion bigint, noofsuitcase integer, isactive boolean NOT NULL DEFAULT true,
  offloadregonumber text, offloadchauffername text, offloadmobilenumber text, reffocvehicletype bigint, totaldistance integer,
  refcopybooking bigint, islevyapplied boolean NOT NULL DEFAULT false, levyamount numeric NOT NULL DEFAULT 0,
  isreturnbooking boolean NOT NULL DEFAULT false, referencebookingnumber text, noofcarryon bigint, externalid bigint,
  externalaccountno text, miscnotes text, cancelreason text, cancelnumber text, canceluser text, bookingcanceldate timestamp,
  created timestamp NOT NULL DEFAULT localtimestamp, modified timestamp NOT NULL DEFAULT localtimestamp);
CREATE TABLE bookingpoint (id bigserial PRIMARY KEY, refbooking bigint REFERENCES booking, refbookingpointtype bigint REFERENCES bookingpointtype,
  refsuburb bigint REFERENCES suburb, reffacility bigint, reffacilitymeetingpoint bigint, isactive boolean NOT NULL DEFAULT true,
  flightno text, addressline text, addressdescription text, phoneno text, eta timestamp, specialinstructions text,
  latitude double precision, longitude double precision, legno integer, suburbname text, reftravelclass bigint,
  estimatedendtime timestamp, externalid bigint);
CREATE TABLE bookingpassenger (id bigserial PRIMARY KEY, refbooking bigint REFERENCES booking, refpassenger bigint REFERENCES passenger);
CREATE TABLE bookingrequest (id bigserial PRIMARY KEY, refbooking bigint REFERENCES booking, refrequest bigint REFERENCES request, externalid bigint);
CREATE TABLE bookingvoucher (refbooking bigint PRIMARY KEY REFERENCES booking, refvoucher bigint REFERENCES voucher);
CREATE TABLE bookingextension (refbooking bigint PRIMARY KEY REFERENCES booking, refcostcenter bigint, asdirected boolean NOT NULL DEFAULT false, refuser bigint);

CREATE TABLE parameters (name text PRIMARY KEY, value text);

-- Reference rows named by the code's constants.
INSERT INTO bookingpointtype VALUES (1, 'Pickup'), (2, 'Drop-off'), (3, 'Via');
INSERT INTO bookingtype VALUES (1, 'Standard'), (3, 'Excess');
INSERT INTO bookingstatus VALUES (1, 'New'), (10, 'Excess quote'), (12, 'Cancelled');

-- The client that a booking API key belongs to; an unknown key raises the text the controllers match.
CREATE FUNCTION apikey_client(p_key text) RETURNS bigint LANGUAGE plpgsql STABLE AS $$
DECLARE v_id bigint;
BEGIN
  SELECT id INTO v_id FROM client WHERE bookingapikey = p_key;
  IF v_id IS NULL THEN RAISE EXCEPTION 'Invalid API key.'; END IF;
  RETURN v_id;
END $$;
