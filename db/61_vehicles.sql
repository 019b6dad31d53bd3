-- Dispatch and vehicles: the chauffeur and car of a booking, a port's chauffeurs and fleet, the
-- vehicles free at a port with their next booking, the vehicle list, and the tracker of a booking's car.

ALTER TABLE vehicle ADD COLUMN IF NOT EXISTS speed double precision;
ALTER TABLE chauffeur ADD COLUMN IF NOT EXISTS refchauffeurstatus bigint;

-- The car of a booking: the vehicle dispatched to it, else the one its chauffeur drives.
CREATE FUNCTION vehicle_ofbooking(p_booking bigint) RETURNS bigint LANGUAGE sql STABLE AS $$
  SELECT coalesce(b.refvehicle, ch.refvehicle) FROM booking b LEFT JOIN chauffeur ch ON ch.id = b.refchauffeur
  WHERE b.id = p_booking $$;

-- The current local time at a port (its UTC offset, else the server's time).
CREATE FUNCTION vehicle_porttime(p_port bigint) RETURNS timestamp LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT (now() AT TIME ZONE 'UTC') + p.utcoffset::interval FROM port p
                   WHERE p.id = p_port AND coalesce(p.utcoffset, '') <> ''), localtimestamp) $$;

-- The chauffeur and car assigned to a booking of the key's client.
CREATE FUNCTION CustomerAPI_Chauffeur_S(P_BookingId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("DriverId" bigint, "Code" text, "DriverName" text, "DriverMobileNumber" text, "DriverGPSUrl" text,
  "RegoNumber" text, "VehicleCode" text, "VehicleType" text, "VehicleColour" text, "VehicleMake" text,
  "VehicleModel" text, "TrackerId" text, "Latitude" double precision, "Longitude" double precision,
  "LastLocationUpdate" timestamp)
LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT ch.id, ch.code, ch.name, ch.mobilenumber, ch.drivergpsurl, v.regonumber, v.code, vt.description,
         v.colour, v.make, v.model, v.trackerid, v.latitude, v.longitude, v.lastlocationupdate
  FROM booking b
  JOIN chauffeur ch ON ch.id = b.refchauffeur
  LEFT JOIN vehicle v ON v.id = vehicle_ofbooking(b.id)
  LEFT JOIN vehicletype vt ON vt.id = v.refvehicletype
  WHERE b.id = P_BookingId AND b.refclient = v_client;
END $$;

-- A port's active chauffeurs, or the one asked for.
CREATE FUNCTION CustomerAPI_ChauffeursByPort_S(P_PortId bigint DEFAULT NULL, P_ChauffeurId bigint DEFAULT NULL)
RETURNS TABLE ("ChauffeurId" bigint, "Code" text, "Name" text, "MobileNumber" text, "LicenseExpiryDate" timestamp,
  "DeviceId" text)
LANGUAGE plpgsql STABLE AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM port WHERE id = P_PortId) THEN RAISE EXCEPTION 'Invalid Port Id.'; END IF;
  IF P_ChauffeurId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM chauffeur WHERE id = P_ChauffeurId AND refport = P_PortId) THEN
    RAISE EXCEPTION 'Invalid Chuaffeur Id.';
  END IF;
  RETURN QUERY SELECT ch.id, ch.code, ch.name, ch.mobilenumber, ch.licenseexpirydate, ch.deviceid FROM chauffeur ch
    WHERE ch.refport = P_PortId AND ch.isactive AND (P_ChauffeurId IS NULL OR ch.id = P_ChauffeurId) ORDER BY ch.name, ch.id;
END $$;

-- The vehicle a chauffeur drives, with its last position.
CREATE FUNCTION CustomerAPI_AssignedVehicle_S(P_ChauffeurId bigint DEFAULT NULL)
RETURNS TABLE ("RegoNumber" text, "Code" text, "VehicleType" text, "Colour" text, "Make" text, "Model" text,
  "Longitude" text, "Latitude" text, "LastLocationUpdate" timestamp)
LANGUAGE sql STABLE AS $$
  SELECT v.regonumber, v.code, vt.description, v.colour, v.make, v.model, v.longitude::text, v.latitude::text,
         v.lastlocationupdate
  FROM chauffeur ch JOIN vehicle v ON v.id = ch.refvehicle LEFT JOIN vehicletype vt ON vt.id = v.refvehicletype
  WHERE ch.id = P_ChauffeurId $$;

-- The vehicles of a port marked available.
CREATE FUNCTION CustomerAPI_AvailableVehiclesByPort_S(P_PortId bigint DEFAULT NULL)
RETURNS TABLE ("VehicleId" bigint, "RegoNumber" text, "Code" text, "VehicleType" text, "Colour" text, "Make" text,
  "Model" text)
LANGUAGE sql STABLE AS $$
  SELECT v.id, v.regonumber, v.code, vt.description, v.colour, v.make, v.model
  FROM vehicle v LEFT JOIN vehicletype vt ON vt.id = v.refvehicletype
  WHERE v.refport = P_PortId AND v.isavailable ORDER BY v.code, v.id $$;

-- All vehicles, or those of the vehicle type with this code (an empty filter means all).
CREATE FUNCTION BookingAPI_Vehicle_S(P_VehicleTypeFilter text DEFAULT NULL)
RETURNS TABLE ("Id" bigint, "Code" text) LANGUAGE sql STABLE AS $$
  SELECT v.id, v.code FROM vehicle v LEFT JOIN vehicletype vt ON vt.id = v.refvehicletype
  WHERE coalesce(P_VehicleTypeFilter, '') = '' OR vt.code = P_VehicleTypeFilter ORDER BY v.code, v.id $$;

-- For each vehicle of a port, its next booking (the earliest active one whose pickup is not yet
-- past at the port's time), with the port's time and the highest sensitivity level of its passengers.
CREATE FUNCTION CustomerAPI_NextBookingForVehicle_S(P_PortId bigint DEFAULT NULL)
RETURNS TABLE ("BookingId" bigint, "BookingNumber" text, "BookingDate" timestamp, "PickupTime" timestamp,
  "RefVehicle" bigint, "RefBookingStatus" bigint, "ClientSensitivityLevel" bigint, "PortDateTime" timestamp)
LANGUAGE sql STABLE AS $$
  SELECT DISTINCT ON (v.id) b.id, b.bookingnumber, b.bookingdate, supplier_pickuptime(b.id), v.id, b.refbookingstatus,
         (SELECT max(p.refsensitivitylevel) FROM bookingpassenger bpx JOIN passenger p ON p.id = bpx.refpassenger
           WHERE bpx.refbooking = b.id),
         vehicle_porttime(P_PortId)
  FROM vehicle v JOIN booking b ON vehicle_ofbooking(b.id) = v.id
  WHERE v.refport = P_PortId AND b.isactive AND NOT b.isquote AND coalesce(b.refbookingstatus, 0) <> 12
    AND b.datecompleted IS NULL AND supplier_pickuptime(b.id) >= vehicle_porttime(P_PortId)
  ORDER BY v.id, supplier_pickuptime(b.id), b.id $$;

-- A port's fleet with each car's last fix and the active chauffeur driving it.
CREATE FUNCTION CustomerAPI_VehiclesByPort_S(P_PortId bigint DEFAULT NULL)
RETURNS TABLE ("VehicleId" bigint, "RegoNumber" text, "Code" text, "VehicleType" text, "Colour" text, "Make" text,
  "Model" text, "Longitude" double precision, "Latitude" double precision, "Speed" double precision,
  "LastLocationUpdate" timestamp, "ChauffeurId" bigint, "ChauffeurStatusId" bigint)
LANGUAGE sql STABLE AS $$
  SELECT v.id, v.regonumber, v.code, vt.description, v.colour, v.make, v.model, v.longitude, v.latitude, v.speed,
         v.lastlocationupdate, ch.id, ch.refchauffeurstatus
  FROM vehicle v
  LEFT JOIN vehicletype vt ON vt.id = v.refvehicletype
  LEFT JOIN LATERAL (SELECT c.id, c.refchauffeurstatus FROM chauffeur c WHERE c.refvehicle = v.id AND c.isactive
                     ORDER BY c.id LIMIT 1) ch ON true
  WHERE v.refport = P_PortId ORDER BY v.code, v.id $$;

-- The tracker of the car of the key's client's booking with this number.
CREATE FUNCTION CustomerAPI_VehicleTrackerId_S(P_BookingNumber text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("TrackerId" text) LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT v.trackerid FROM booking b JOIN vehicle v ON v.id = vehicle_ofbooking(b.id)
  WHERE b.bookingnumber = P_BookingNumber AND b.refclient = v_client ORDER BY b.id DESC LIMIT 1;
END $$;
