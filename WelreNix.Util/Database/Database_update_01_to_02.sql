-- Brings a database of version 1 to version 2.
UPDATE "Version" SET version = '2';
