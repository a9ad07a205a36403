/*
 * Checks DBConnect against a live database; each test seeds its own table with two known rows
 * through Connect, then asserts on queries, counts, errors, parameterised commands, scalars, reads
 * of the last result, commits and closing.
 */
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Utilities;
using Xunit;

public class DBConnectTests
{
    /// <summary>
    /// Drops any leftover table before recreating it, so every test starts from Tea at 2.5 and Cake
    /// at 3 in a table no other test touches.
    /// </summary>
    static DBConnect Connect(string table)
    {
        DBConnect db = new DBConnect();
        db.DoUpdate("DROP TABLE IF EXISTS " + table);
        db.DoUpdate("CREATE TABLE " + table + " (Id INTEGER PRIMARY KEY, Name NVARCHAR(20), Price DECIMAL(5,2))");
        db.DoUpdate("INSERT INTO " + table + " VALUES (1, 'Tea', 2.5), (2, 'Cake', 3)");
        return db;
    }

    [Fact]
    public void GetDataSetReturnsRowsWithColumnNamesAndCount()
    {
        DBConnect db = Connect("Query");
        DataTable table = db.GetDataSet("SELECT Id, Name FROM Query ORDER BY Id").Tables[0];
        Assert.Equal("Cake", table.Rows[1]["Name"]);
        // Only Cake, priced 3, exceeds 2.6, so the count out parameter should be 1.
        db.GetDataSet("SELECT * FROM Query WHERE Price > 2.6", out int count);
        Assert.Equal(1, count);
    }

    [Fact]
    public void GetDataSetReportsTheServersError()
    {
        DBConnect db = Connect("Report");
        Assert.NotNull(db.GetDataSet("SELECT * FROM Report", out int count, out string error));
        Assert.Equal((2, ""), (count, error));
        // A failing query should give null, a count of 0 and the server's message, not an
        // exception.
        Assert.Null(db.GetDataSet("SELECT * FROM Missing", out count, out error));
        Assert.Equal((0, "no such table: Missing"), (count, error));
    }

    [Fact]
    public void DoUpdateReturnsRowsAffected()
    {
        DBConnect db = Connect("Statement");
        Assert.Equal(2, db.DoUpdate("UPDATE Statement SET Price = 1"));
        // A statement that fails is expected to report -1 instead of raising.
        Assert.Equal(-1, db.DoUpdate("DELETE FROM Missing"));
        Assert.Equal(1, db.DoUpdate("DELETE FROM Statement WHERE Id = 1"));
    }

    [Fact]
    public void CommandObjectsCarryParameters()
    {
        DBConnect db = Connect("Command");
        SqlCommand insert = new SqlCommand("INSERT INTO Command (Name, Price) VALUES (@Name, @Price)");
        insert.Parameters.AddWithValue("@Name", "Jam");
        insert.Parameters.AddWithValue("@Price", 4.25m);
        Assert.Equal(1, db.DoUpdateUsingCmdObj(insert));
        SqlCommand select = new SqlCommand("SELECT Name, Price FROM Command WHERE Price > @Min");
        // Tea at 2.5 and Cake at 3 fall below 3.5, leaving the inserted Jam as the single match.
        select.Parameters.AddWithValue("@Min", 3.5);
        DataRow row = Assert.Single(db.GetDataSetUsingCmdObj(select).Tables[0].Rows.Cast<DataRow>());
        Assert.Equal(("Jam", 4.25), (row["Name"], row["Price"]));
    }

    [Fact]
    public void ExecuteScalarFunctionReturnsTheCount()
    {
        DBConnect db = Connect("Scalar");
        // Unlike GetDataSet, a failing command here is expected to throw SqlException.
        Assert.Throws<SqlException>(() => db.ExecuteScalarFunction(new SqlCommand("SELECT * FROM Missing")));
        Assert.Equal(2, db.ExecuteScalarFunction(new SqlCommand("SELECT COUNT(*) FROM Scalar")));
    }

    [Fact]
    public void GetRowsAndGetFieldReadTheLastResult()
    {
        DBConnect db = Connect("Result");
        DataSet first = db.GetDataSet("SELECT * FROM Result ORDER BY Id DESC");
        // This becomes the last result, so GetField reads ascending order while GetRow reads the
        // DESC set passed in; both yield Id 2.
        db.GetDataSet("SELECT * FROM Result ORDER BY Id");
        Assert.Equal(2, db.GetRow(first, 0)["Id"]);
        Assert.Equal(2, db.GetField("Id", 1));
        // Cake's price of 3 is not below 3, so Tea is the only filtered row.
        Assert.Equal("Tea", ((DataRow)db.GetRows("Price < 3").GetValue(0))["Name"]);
    }

    [Fact]
    public void CommitDataSetWritesEveryChange()
    {
        DBConnect db = Connect("Saved");
        DataTable table = db.GetDataSet("SELECT Id, Name FROM Saved ORDER BY Id").Tables[0];
        table.Rows[0]["Name"] = "Coffee";
        table.Rows[1].Delete();
        table.Rows.Add(3, "Jam");
        // One commit is expected to apply the edit, the deletion and the insert together, leaving
        // Ids 1 and 3.
        db.CommitDataSet(table.DataSet);
        table = db.GetDataSet("SELECT Id, Name FROM Saved ORDER BY Id").Tables[0];
        Assert.Equal(new object[] { 1, "Coffee", 3, "Jam" }, table.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
    }

    [Fact]
    public void CloseConnectionClosesTheConnectionHandedOut()
    {
        DBConnect db = new DBConnect();
        db.GetConnection().Open();
        db.CloseConnection();
        Assert.Equal(ConnectionState.Closed, db.GetConnection().State);
    }
}
