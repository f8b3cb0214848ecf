-- Schema and sample data of the plant database (SQLite). The sample devices are on the device
-- stand-in at 127.0.0.1:5020 (see README).
CREATE TABLE sys_User (ID INTEGER PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE sys_EquipGroup (ID INTEGER PRIMARY KEY, UserID INTEGER NOT NULL, Name TEXT NOT NULL);
CREATE TABLE sys_Equip (
  ID INTEGER PRIMARY KEY, Name TEXT NOT NULL,
  LinkMode INTEGER NOT NULL, Serial TEXT NOT NULL, Ip TEXT NOT NULL, Ipport INTEGER NOT NULL,
  GroupID INTEGER NOT NULL, Team TEXT NOT NULL,
  IOMode INTEGER NOT NULL, Addr INTEGER NOT NULL, Io INTEGER NOT NULL, IsTiming INTEGER NOT NULL,
  va DOUBLE NOT NULL, vb DOUBLE NOT NULL,
  ImageIndexOffLine TEXT NOT NULL, ImageIndexOn TEXT NOT NULL, ImageIndexOff TEXT NOT NULL);
CREATE TABLE sys_EquipTiming (
  ID INTEGER PRIMARY KEY, EquipID INTEGER NOT NULL, State INTEGER NOT NULL,
  BeginTime DATETIME NOT NULL, EndTime DATETIME NOT NULL, WorkMode INTEGER NOT NULL,
  DOState1 INTEGER NOT NULL, DOState2 INTEGER NOT NULL, DOState3 INTEGER NOT NULL, DOState4 INTEGER NOT NULL,
  DOTime1 INTEGER NOT NULL, DOTime2 INTEGER NOT NULL, DOTime3 INTEGER NOT NULL, DOTime4 INTEGER NOT NULL,
  Week1 INTEGER NOT NULL, Week2 INTEGER NOT NULL, Week3 INTEGER NOT NULL, Week4 INTEGER NOT NULL,
  Week5 INTEGER NOT NULL, Week6 INTEGER NOT NULL, Week7 INTEGER NOT NULL);
-- DataKey 0 year, 1 month, 2 day, 3 hour, 4 ten minutes, 5 minute, 6 current value
CREATE TABLE s_equipdata (
  ID INTEGER PRIMARY KEY, Equipid INTEGER NOT NULL, DataKey INTEGER NOT NULL,
  DIDO INTEGER NOT NULL, AIAO DOUBLE NOT NULL, CreateDate DATETIME NOT NULL);
CREATE INDEX ix_equipdata ON s_equipdata (Equipid, DataKey);

INSERT INTO sys_User VALUES (1, 'admin');
INSERT INTO sys_EquipGroup VALUES (1, 1, 'Pump house');
INSERT INTO sys_Equip VALUES (1, 'Pump relay', 1, '', '127.0.0.1', 5020, 1, 'TeamA', 0, 1, 1, 1, 1, 0, 'offline', 'on', 'off');
INSERT INTO sys_Equip VALUES (2, 'Tank full input', 1, '', '127.0.0.1', 5020, 1, 'TeamB', 1, 2, 0, 0, 1, 0, 'offline', 'on', 'off');
INSERT INTO sys_Equip VALUES (3, 'Tank level', 1, '', '127.0.0.1', 5020, 1, 'TeamB', 2, 3, 0, 0, 1, 0, 'offline', 'on', 'off');
INSERT INTO sys_Equip VALUES (4, 'Water temperature', 1, '', '127.0.0.1', 5020, 1, 'TeamB', 3, 4, 0, 0, 0.1, -40, 'offline', 'on', 'off');
-- Daily: the pump relay opens at 08:00 (480) and closes at 18:00 (1080).
INSERT INTO sys_EquipTiming VALUES (1, 1, 1, '2020-01-01 00:00:00', '2099-12-31 00:00:00', 2,
  2, 1, 0, 0, 480, 1080, 0, 0, 1, 1, 1, 1, 1, 1, 1);
