-- Brings a database of version 4 to version 5.
UPDATE "Version" SET version = '5';
