CREATE TABLE Car (car_id INTEGER PRIMARY KEY AUTOINCREMENT, make TEXT, model TEXT, year TEXT, color TEXT, horesepower TEXT, transmission TEXT, milage TEXT, ask_price INT NOT NULL, addl_comm TEXT, usr_id TEXT, status TEXT, reg_city TEXT, img_path TEXT);
CREATE TABLE Bike (bike_id INTEGER PRIMARY KEY AUTOINCREMENT, make TEXT, model TEXT, year TEXT, color TEXT, horsepower TEXT, milage TEXT, ask_price INT NOT NULL, addl_comm TEXT, usr_id TEXT, status TEXT, reg_city TEXT, img_path TEXT);
CREATE TABLE BuyR (req_id INTEGER PRIMARY KEY AUTOINCREMENT, usr_id TEXT, car_id INT NOT NULL, req_status TEXT);
CREATE TABLE Login (uname TEXT PRIMARY KEY, passwd TEXT, type TEXT);
CREATE TABLE User (email TEXT PRIMARY KEY, name TEXT, residence TEXT, contact TEXT);
INSERT INTO Login VALUES ('admin@autoville.example', '1aaa6ab0d7554359b01cbf4148a0ac242EhHMmxH48K/l7d6Rq+cTAwM8Qz98KFntLklKxxChgE=', 'Admin');
