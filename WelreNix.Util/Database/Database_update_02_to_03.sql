-- Brings a database of version 2 to version 3.
UPDATE "Version" SET version = '3';
