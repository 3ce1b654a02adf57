-- A sample of the host's database for the OleDb stand-in (stubs/OleDb), which reads it with SQLite.
-- Build it with: sqlite3 sample.db < stubs/sample-data.sql
-- Column types are those that the report code's getters read: TEXT (GetString), CURRENCY
-- (GetDecimal), INTEGER (GetInt32), SMALLINT (GetInt16), BIT (GetBoolean) and DATETIME
-- (GetDateTime, stored as 'yyyy-MM-dd HH:mm:ss').
CREATE TABLE Employee (Employee INTEGER PRIMARY KEY, Surname TEXT, Forenames TEXT, [Works Number] TEXT, Department INTEGER);
CREATE TABLE Expense (Type TEXT PRIMARY KEY, Description TEXT);
CREATE TABLE [Transaction] (ID INTEGER PRIMARY KEY, Employee INTEGER, Type TEXT, [Date] DATETIME, Description TEXT,
  Cash CURRENCY, Expenses CURRENCY, Notional CURRENCY, Option00 SMALLINT, P9D BIT, Taxable TEXT);
CREATE TABLE Category (Category TEXT PRIMARY KEY, Description TEXT, Reinbursement BIT);
CREATE TABLE CostTransactions (ID INTEGER PRIMARY KEY, Employee INTEGER, Type TEXT, Category TEXT, Amount CURRENCY,
  [Date] DATETIME, Description TEXT);
CREATE TABLE EmployeeTaxReturn (NameID TEXT, Name TEXT, WorksNumber TEXT, Description TEXT, BoxNumber TEXT, Amount CURRENCY);

INSERT INTO Employee VALUES (1, 'Smith ', 'John', 'W001', 1), (2, 'Jones', ' Mary', 'W002', 1), (3, 'Brown', 'Peter', 'W003', 2);
INSERT INTO Expense VALUES ('A', 'Assets transferred'), ('C', 'Cars'), ('G', 'Vans'), ('M', 'Medical insurance'),
  ('N', 'Travel and subsistence');
INSERT INTO [Transaction] VALUES
  (1, 1, 'A', '2024-05-01 00:00:00', 'Laptop', 100, NULL, 25, 0, 0, 'T'),
  (2, 1, 'M', '2024-06-15 00:00:00', 'Health cover', 200, NULL, NULL, 0, 0, 'T'),
  (3, 2, 'A', '2024-07-01 00:00:00', 'Phone', 50.5, NULL, 10, 0, 0, 'N'),
  (4, 3, 'M', '2024-08-01 00:00:00', 'Health cover', 300, NULL, 0, 0, 0, 'P'),
  (5, 1, 'A', '2023-03-01 00:00:00', 'Old laptop', 80, NULL, 0, 0, 0, 'T'),
  (6, 1, 'G', '2024-05-10 00:00:00', 'Van', 3000, NULL, 0, 1, 0, 'T'),
  (7, 1, 'G', '2024-09-10 00:00:00', 'Second van', 1000, NULL, 0, 1, 0, 'T'),
  (8, 2, 'G', '2024-05-10 00:00:00', 'Van with fuel', 5000, NULL, 0, 2, 0, 'T'),
  (9, 1, 'C', '2024-06-01 00:00:00', 'Car on P9D', 500, NULL, 0, 0, 1, 'T'),
  (10, 1, 'N', '2024-05-20 00:00:00', 'Train fares', NULL, 40, 10, 0, 0, 'D'),
  (11, 2, 'N', '2024-06-20 00:00:00', 'Hotel', NULL, 120, NULL, 0, 0, 'D'),
  (12, 3, 'N', '2025-01-10 00:00:00', 'Taxi', NULL, 30, 0, 0, 0, 'S');
INSERT INTO Category VALUES ('FUEL', 'Fuel', 0), ('REPAIR', 'Repairs', 0), ('REIMB', 'Employee contribution', 1);
INSERT INTO CostTransactions VALUES
  (1, 1, 'C', 'FUEL', 60, '2024-05-05 00:00:00', 'Petrol'),
  (2, 1, 'C', 'REIMB', 50, '2024-05-06 00:00:00', 'Contribution'),
  (3, 3, 'C', 'REPAIR', 120, '2024-06-01 00:00:00', 'Tyres'),
  (4, 2, 'G', 'FUEL', 70, '2024-06-01 00:00:00', 'Diesel');
INSERT INTO EmployeeTaxReturn VALUES ('Smith, John1', 'Smith, John', 'W001', 'Assets transferred', '13', 125),
  ('Jones, Mary2', 'Jones, Mary', 'W002', 'Assets transferred', '13', 60.5);
