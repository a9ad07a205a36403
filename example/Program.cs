/*
 * Creates a Products table with two rows through DBConnect, then prints each row's values
 * space-separated from a SELECT query.
 */
using System;
using System.Data;
using Utilities;

DBConnect db = new DBConnect();
db.DoUpdate("CREATE TABLE Products (Id INTEGER PRIMARY KEY, Name NVARCHAR(20), Price DECIMAL(5,2))");
db.DoUpdate("INSERT INTO Products VALUES (1, 'Tea', 2.5), (2, 'Cake', 3.75)");
foreach (DataRow row in db.GetDataSet("SELECT * FROM Products").Tables[0].Rows)
    Console.WriteLine(string.Join(" ", row.ItemArray));
