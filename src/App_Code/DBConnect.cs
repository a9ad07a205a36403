using System;
using System.Data.SqlClient;
using System.Data;


 namespace Utilities
{
    /// <summary>
    /// Each instance owns a single connection that every method shares. The methods that open it
    /// also close it, so it is closed between calls, and opening it while already open throws.
    /// </summary>
    public class DBConnect
    {
        //instance fields
        SqlConnection myConnectionSql;
        SqlCommand objCmd;
        SqlDataReader objDataReader;
        /// <summary>
        /// Holds the DataSet from the most recent fill, which GetRows and GetField read.
        /// </summary>
        DataSet ds;
        /// <summary>
        /// Holds the adapter from the most recent fill, which CommitDataSet reuses.
        /// </summary>
        SqlDataAdapter myAdapter;
        String SqlConnectString = "server=db-server.example;Database=sample_db;User id=db_user;Password=<password>";
		
		

        //constructor with no parameters
        public DBConnect()
        {
            myConnectionSql = new SqlConnection(SqlConnectString);
        } //end of constructor

        //gets records - including headings
        public DataSet GetDataSet(String SqlSelect)
        {
            myAdapter = new SqlDataAdapter(SqlSelect, myConnectionSql);
            DataSet myDataSet = new DataSet();
            // Fill opens and closes the connection itself when it is closed, so no explicit Open
            // is needed.
            myAdapter.Fill(myDataSet);
            ds = myDataSet;
            return myDataSet;
        } //end of GetDataSet

        //gets records - including headings.
        //Gets record count now.
        public DataSet GetDataSet(String SqlSelect, out int theRecordCount)
        {
            myAdapter = new SqlDataAdapter(SqlSelect, myConnectionSql);
            DataSet myDataSet = new DataSet();
            myAdapter.Fill(myDataSet);
            ds = myDataSet;
            // An empty result gives a count of 0.
            theRecordCount = ds.Tables[0].Rows.Count;
            return myDataSet;
        } //end of GetDataSet

        //gets records - including headings.
        //Gets record count and error message now.
        public DataSet GetDataSet(String SqlSelect, out int theRecordCount, out String theErrorMessage)
        {
            try
            {
                myAdapter = new SqlDataAdapter(SqlSelect, myConnectionSql);
                DataSet myDataSet = new DataSet();
                myAdapter.Fill(myDataSet);
                ds = myDataSet;
                theRecordCount = ds.Tables[0].Rows.Count;
                // An empty message means success. On failure the count is 0 and the method returns
                // null.
                theErrorMessage = "";
                return myDataSet;

            }
            catch (Exception ex)
            {
                theRecordCount = 0;
                theErrorMessage = ex.Message;
                return null;

            }
        } //end of GetDataSet

        //Updates to database, returns rows affected.
        public Int32 DoUpdate(String SqlManipulate)
        {

            objCmd = new SqlCommand(SqlManipulate, myConnectionSql);


            try
            {
                myConnectionSql.Open();

                Int32 rowsAffected;

                // ExecuteNonQuery also returns -1 when no row count is reported, so -1 alone does
                // not mean the catch below ran.
                rowsAffected = objCmd.ExecuteNonQuery();

                myConnectionSql.Close();
                return rowsAffected;

            }
            catch (Exception e)
            {
                myConnectionSql.Close();
                return -1;
            }

        } //end of DoUpdate

        //Updates, deletes, adds to database using Cmd Object, returns rows affected
        public Int32 DoUpdateUsingCmdObj(SqlCommand theCommandObject)
        {

            try
            {
                // Any connection already set on the command is replaced by this instance's
                // connection.
                theCommandObject.Connection = myConnectionSql;

                theCommandObject.Connection.Open();

                Int32 rowsAffected;

                rowsAffected = theCommandObject.ExecuteNonQuery();

                theCommandObject.Connection.Close();

                return rowsAffected;

            }
            catch (Exception e)
            {
                myConnectionSql.Close();
                return -1;
            }

        } //end of DoUpdateUsingCmdObj

        //Does select query using Cmd Object, Returns DataSet
        public DataSet GetDataSetUsingCmdObj(SqlCommand theCommand)
        {

            theCommand.Connection = myConnectionSql;
            myAdapter = new SqlDataAdapter(theCommand);
            DataSet myDataSet = new DataSet();
            myAdapter.Fill(myDataSet);
            ds = myDataSet;
            return myDataSet;
        } //end of GetDataSetUsingCmdObj


        //get one row as a DataRow, takes a row number
        public DataRow GetRow(DataSet theDataSet, Int32 theRow)
        {
            return theDataSet.Tables[0].Rows[theRow];
        } //end of GetRow

        //get an array of rows matching a condition
        public Array GetRows(String theCondition)
        {
            // The condition uses DataTable filter syntax and reads the last filled DataSet. No
            // matches give an empty DataRow array.
            return ds.Tables[0].Select(theCondition);
        } //end of GetRows

        //get one field in a row, takes a fieldname and row number
        public Object GetField(String theFieldName, Int32 theRow)
        {
            return ds.Tables[0].Rows[theRow][theFieldName];
        } //end of GetField

        //commits dataset to database.
        public void CommitDataSet(DataSet theDataSet)
        {
            // The builder generates insert, update and delete commands from the last adapter's
            // select. They apply to whatever table that query read.
            SqlCommandBuilder myBuilder = new SqlCommandBuilder(myAdapter);
            myAdapter.Update(theDataSet);
        } //end of commitDataSet

        //Executes a query that must return a scalar value. Used for Count queries.
        public Object ExecuteScalarFunction(SqlCommand theCommand)
        {
            theCommand.Connection = myConnectionSql;
            Object theResult;

            // Open sits outside the try, so a failed Open is not followed by Close. Once open, the
            // finally closes the connection even when ExecuteScalar throws.
            theCommand.Connection.Open();
            try
            {
                // This is the first column of the first row. It is null when there are no rows and
                // DBNull when that value is NULL.
                theResult = theCommand.ExecuteScalar();
            }
            finally
            {
                theCommand.Connection.Close();
            }
            return theResult;

        } //end of ExecuteScalarFunction

        public SqlConnection GetConnection()
        {
            return myConnectionSql;
        }

        //Closes connection if it is open.
        public void CloseConnection()
        {
            try
            {
                myConnectionSql.Close();
            }
            catch (Exception e)
            {

            }
        } //end of CloseConnection

        //desctructor
        ~DBConnect()
        {
            try
            {
                myConnectionSql.Close();
            }
            catch (Exception e)
            {

            }
        } //end of desctructor

    } //end of class  
}
