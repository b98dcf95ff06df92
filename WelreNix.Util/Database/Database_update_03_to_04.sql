-- Brings a database of version 3 to version 4.
UPDATE "Version" SET version = '4';
