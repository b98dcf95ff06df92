-- Creates the database named by the psql variable DATABASE_NAME, its tables and the rows the
-- program expects, at database version 5:
--   psql -U postgres -d postgres -v DATABASE_NAME=WelreNix -f WelreNix_backup.sql
\set ON_ERROR_STOP on
CREATE DATABASE :"DATABASE_NAME" ENCODING 'UTF8' TEMPLATE template0;
\connect :DATABASE_NAME

BEGIN;

CREATE TABLE "Installation" (
    id serial PRIMARY KEY,
    name text
);

-- A device is deleted with its records, alarms and power lines.
CREATE TABLE "Equipment" (
    id serial PRIMARY KEY,
    ip text,
    model text,
    "webUser" text,
    "webPassword" text,
    name text,
    location text,
    owner text,
    "autoPoolEnabled" boolean,
    "autoRefreshEnabled" boolean,
    "installationId" integer REFERENCES "Installation" (id)
);

CREATE TABLE "Contact" (
    id serial PRIMARY KEY,
    name text,
    telephone text,
    email text
);

-- The warnings of a contact for an installation go with the contact or the installation.
CREATE TABLE "ContactInstallation" (
    "contactId" integer REFERENCES "Contact" (id) ON DELETE CASCADE,
    "installationId" integer REFERENCES "Installation" (id) ON DELETE CASCADE,
    "sendFault" boolean,
    "mailEquipmentAlarm" boolean,
    "attachComtrade" boolean,
    PRIMARY KEY ("contactId", "installationId")
);

CREATE TABLE "Alarm" (
    id serial PRIMARY KEY,
    "startDate" timestamp with time zone NOT NULL,
    "endDate" timestamp with time zone,
    state boolean,
    "equipmentId" integer REFERENCES "Equipment" (id) ON DELETE CASCADE,
    type integer,
    "sentMail" boolean
);

-- A record is deleted with its fault line locations and fault locations.
CREATE TABLE "Comtrade" (
    id serial PRIMARY KEY,
    name text,
    trigger timestamp without time zone NOT NULL,
    "triggerUtc" text,
    reason text,
    duration text,
    type text,
    terminal text,
    "equipmentId" integer REFERENCES "Equipment" (id) ON DELETE CASCADE,
    "insertDate" timestamp without time zone NOT NULL,
    "hasFault" boolean,
    "sentFaultMail" boolean
);

CREATE TABLE "LocationFaultLine" (
    id serial PRIMARY KEY,
    circuit text,
    type integer,
    range text,
    "comtradeId" integer REFERENCES "Comtrade" (id) ON DELETE CASCADE
);

CREATE TABLE "Powerline" (
    id serial PRIMARY KEY,
    "equipmentAId" integer REFERENCES "Equipment" (id) ON DELETE CASCADE,
    "equipmentBId" integer REFERENCES "Equipment" (id) ON DELETE CASCADE,
    "lineName" text,
    length numeric,
    "lengthSectionA" numeric,
    "kSectionA" numeric,
    "lengthSectionB" numeric,
    "kSectionB" numeric,
    threshold numeric,
    "terminalA" text,
    "terminalB" text,
    "currentCircuitNameA" text,
    "currentCircuitNameB" text
);

CREATE TABLE "FaultLocationAlgorithm" (
    id serial PRIMARY KEY,
    name text,
    "travelingWaveCoefficient" double precision,
    "waveFormCoefficient" double precision
);

-- Timestamps are NanoDateTime texts.
CREATE TABLE "FaultLocation" (
    id serial PRIMARY KEY,
    "sourceComtradeRecordId" integer REFERENCES "Comtrade" (id) ON DELETE CASCADE,
    "targetComtradeRecordId" integer REFERENCES "Comtrade" (id) ON DELETE CASCADE,
    "powerTransmissionLineId" integer REFERENCES "Powerline" (id) ON DELETE CASCADE,
    "faultLocationAlgorithmId" integer REFERENCES "FaultLocationAlgorithm" (id),
    "timestampFromSource" text,
    "timestampFromTarget" text,
    "distanceFromSource" double precision,
    "distanceFromTarget" double precision,
    "faultType" integer
);

CREATE TABLE "MailConfig" (
    id serial PRIMARY KEY,
    sender text,
    receiver text,
    auth boolean,
    "authUser" text,
    "authPass" text,
    ssl boolean,
    enabled boolean,
    "smtpServer" text,
    "smtpPort" integer,
    "attachFile" boolean
);

-- Ages of records in days, intervals in minutes.
CREATE TABLE "EquipmentPoolManagerConfig" (
    id serial PRIMARY KEY,
    "autoPoolComtradeTime" integer,
    "manualComtradeTime" integer,
    "autoPoolFault" boolean,
    "autoPoolDisturbance" boolean,
    "autoPoolTravelingWave" boolean,
    "autoPoolSteadyState" boolean,
    "autoPoolSequenceOfEvents" boolean,
    "startAutoPoolOnInit" boolean,
    "comtradeDir" text,
    "autoPoolInterval" integer,
    "autoRefreshInterval" integer,
    "sqlLimit" integer,
    "webServiceLimit" integer,
    "rtTimeStatus" integer,
    "rtTimeout" integer,
    "binaryOrAscii" integer,
    "automaticallyCalculateDistanceComtrade" boolean
);

-- Text, so that psql prints it left-aligned as Utility.GetDatabaseVersion reads it.
CREATE TABLE "Version" (
    id serial PRIMARY KEY,
    version text
);

INSERT INTO "Version" (version) VALUES ('5');

INSERT INTO "FaultLocationAlgorithm" (name, "travelingWaveCoefficient", "waveFormCoefficient") VALUES
    ('Advanced', 1, 1),
    ('Basic', 1, 1),
    ('Timestamp', 1, 1);

INSERT INTO "EquipmentPoolManagerConfig" ("autoPoolComtradeTime", "manualComtradeTime", "autoPoolFault",
    "autoPoolDisturbance", "autoPoolTravelingWave", "autoPoolSteadyState", "autoPoolSequenceOfEvents",
    "startAutoPoolOnInit", "comtradeDir", "autoPoolInterval", "autoRefreshInterval", "sqlLimit",
    "webServiceLimit", "rtTimeStatus", "rtTimeout", "binaryOrAscii", "automaticallyCalculateDistanceComtrade")
VALUES (7, 30, true, true, true, false, true, false, 'C:\COMTRADE', 10, 1, 1000, 100, 5, 30, 0, true);

COMMIT;
