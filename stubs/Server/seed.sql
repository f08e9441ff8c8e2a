-- Seed of the server stand-in: the customer's tables that the app's queries name, the customers
-- that the registration service knows, and the stand-in's own records.

CREATE TABLE TEMPLATE_1005 (DOC_ID INTEGER PRIMARY KEY, CAREROOMSNAME TEXT, CAREROOMSFORMERRESIDENT INTEGER);
CREATE TABLE TEMPLATE_40030 (DOC_ID INTEGER PRIMARY KEY, InternalAreasDescription TEXT, InternalAreasSensor TEXT, InternalAreasRefID INTEGER);
CREATE TABLE TEMPLATE_1006 (DOC_ID INTEGER PRIMARY KEY, CARERSSURNAME TEXT, CARERSFIRSTNAME TEXT, CARERSDEPARTMENT TEXT, CARERSOnlineId TEXT, CARERSFORMERRESIDENT INTEGER);
CREATE TABLE TEMPLATE_60157 (DOC_ID INTEGER PRIMARY KEY, DivisionDescription TEXT);

INSERT INTO TEMPLATE_1005 VALUES (1, 'Reception', 0), (2, 'Kitchen', 0), (3, 'Old Wing', 1);
INSERT INTO TEMPLATE_40030 VALUES
  (11, 'Harbour House', '101', 1),
  (12, 'Harbour House', '102', 2),
  (13, 'Harbour House', '103', 3);

INSERT INTO TEMPLATE_1006 VALUES
  (21, 'Jones', 'Alice', 'Care', '5001', 0),
  (22, 'Smith', 'Bob', 'Care', '5002', 0),
  (23, 'Brown', 'Carol', 'Catering', '5003', 0),
  (24, 'Green', 'Dan', 'Catering', '5004', 1);

INSERT INTO TEMPLATE_60157 VALUES (31, 'North'), (32, 'South');

-- Field indexes of the setup row, as import.HandleReturn reads them.
CREATE TABLE Customers (ID TEXT PRIMARY KEY, Project TEXT, TimeOut TEXT, Method TEXT, Name TEXT, Colour TEXT,
  Image TEXT, Face TEXT, PIN TEXT, FrontBack TEXT, InColour TEXT, OutColour TEXT, Client TEXT, ClockingMethod TEXT,
  Sound TEXT, DirectionCheck TEXT, TextColour TEXT, GeoTimeOut TEXT);
INSERT INTO Customers VALUES
  ('1001', '1', '300', 'Both', 'Evretor', '#336699', '', '1', '1234', '1', '#00AA00', '#AA0000', '1', 'Dropdown Only', '1', '1', '#FFFFFF', '5'),
  ('1002', '2', '300', 'Geolocation', 'Harbour Cleaning', '#CCCC00', '', '0', '2468', '0', '', '', '0', 'ID Only', '0', '0', '#000000', '5'),
  ('1003', '3', '300', 'Both', 'Meadow Care', '#669933', '', '1', '1357', '0', '', '', '1', 'Dropdown Only', '1', '0', '#000000', '5');

CREATE TABLE Clockings (ID INTEGER PRIMARY KEY, EmployeeID TEXT, Unit TEXT, Direction TEXT, Latitude TEXT, Longitude TEXT,
  PhoneTime TEXT, GeoTime TEXT, AppID TEXT, Division TEXT, Photo TEXT);
CREATE TABLE EnrollmentPhotos (ID INTEGER PRIMARY KEY, EmployeeID TEXT, PhotoID TEXT, Photo TEXT, Complete INTEGER);
