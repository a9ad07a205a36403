using System;
using System.Data;
using System.Data.SqlClient;
using Utilities;

DBConnect db = new DBConnect();
db.DoUpdate("CREATE TABLE Products (Id INTEGER PRIMARY KEY, Name NVARCHAR(20), Price DECIMAL(5,2))");
db.DoUpdate("INSERT INTO Products VALUES (1, 'Tea', 2.5)");
SqlCommand cmd = new SqlCommand("INSERT INTO Products VALUES (@Id, @Name, @Price)");
cmd.Parameters.AddWithValue("@Id", 2);
cmd.Parameters.AddWithValue("@Name", "Cake");
cmd.Parameters.AddWithValue("@Price", 3.75m);
db.DoUpdateUsingCmdObj(cmd);
foreach (DataRow row in db.GetDataSet("SELECT * FROM Products").Tables[0].Rows)
    Console.WriteLine(string.Join(" ", row.ItemArray));
