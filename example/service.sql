-- The service's database for the example: program P1, page Orders.
CREATE TABLE UserQueries (Name TEXT PRIMARY KEY, Sql TEXT NOT NULL);
CREATE TABLE ScreenFields (Screen TEXT NOT NULL, Name TEXT NOT NULL);
CREATE TABLE CustomSortingMethods (Screen TEXT NOT NULL, DataRepeater TEXT NOT NULL, "Index" INTEGER NOT NULL, Name TEXT NOT NULL);
CREATE TABLE Items (Code TEXT PRIMARY KEY, Name TEXT NOT NULL, Price REAL NOT NULL, Stock INTEGER NOT NULL);

INSERT INTO Items VALUES ('A1', 'Bolt', 0.25, 100), ('B2', 'Nut', 0.1, 40), ('C3', 'Washer', 0.05, 0);
INSERT INTO ScreenFields VALUES ('Orders', 'Total');
INSERT INTO CustomSortingMethods VALUES ('Orders', 'Lines', 2, 'ByStock'), ('Orders', 'Lines', 1, 'ByCode');

-- Fills the item's name, price and total; warns when more is ordered than is in stock.
INSERT INTO UserQueries VALUES ('P1_Orders_ItemChanged',
'SELECT i.Name AS ItemName, i.Price AS Price, i.Price * @Qty AS Total,
    CASE WHEN i.Code IS NULL THEN ''Unknown item '' || @ItemCode
         WHEN @Qty > i.Stock THEN ''Only '' || i.Stock || '' in stock'' END AS "Message$",
    CASE WHEN i.Code IS NULL THEN ''E'' WHEN @Qty > i.Stock THEN ''W'' ELSE ''I'' END AS "MessageType$"
FROM (SELECT 1) LEFT JOIN Items i ON i.Code = @ItemCode');

-- Prints the order slip, then clicks Save and Close.
INSERT INTO UserQueries VALUES ('P1_Orders_Confirm',
'SELECT ''OrderSlip'' AS "PrintLayout$", 2 AS "PrintCopies$", ''Front desk'' AS "PrintPrinter$",
    @Customer AS Print_Customer, @ItemCode AS Print_Item, @Qty AS Print_Qty, ''btnSave##btnClose'' AS "Click$"');

-- Fills data repeater Lines with the items in stock.
INSERT INTO UserQueries VALUES ('P1_Orders_ShowItems',
'SELECT Code AS "Lines.Code", Name AS "Lines.Name", Price AS "Lines.Price", Stock AS "Lines.Stock"
FROM Items WHERE Stock > 0 ORDER BY Code');

-- Data repeater internal event: the codes of the items with less stock than the quantity.
INSERT INTO UserQueries VALUES ('P1_Orders_LowStock', 'SELECT Code FROM Items WHERE Stock < @Qty ORDER BY Code');
