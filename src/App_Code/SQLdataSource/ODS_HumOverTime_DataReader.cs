/*
 * Serves paged lists of overtime records from the HumOverTime table. Select_HumOverTime returns
 * one page as a data reader, and GetCount_HumOverTime returns the total number of matching rows.
 * Both methods apply the same filter, so a paging data source can call them with the same
 * arguments. Each method sends one SQL batch that copies the matching rows into #temp0 with a row
 * number, reads either a page or the count from it, and then drops it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Configuration;
using PersonalLibrary;

public class ODS_HumOverTime_DataReader
{
    /// <summary>
    /// Reads the connection string at construction, so a missing setting fails before any query
    /// runs.
    /// </summary>
    public ODS_HumOverTime_DataReader()
    {
        Initialize();
    }
    // 以下為資料連接字串
    private string Sql_ConnString = "";
    //----------------------------------------------------------
    public void Initialize()
    {
        // Rejects both a missing entry and one that is empty or only whitespace.
        if (WebConfigurationManager.ConnectionStrings["CHIComp01_21ConnectionString"] == null || WebConfigurationManager.ConnectionStrings["CHIComp01_21ConnectionString"].ConnectionString.Trim() == "")
        {
            throw new Exception("Web.Config 的 <connectionStrings> 區段中，要有一個名稱為 CHIComp01_21ConnectionString 資料庫連接字串。");
        }
        Sql_ConnString = WebConfigurationManager.ConnectionStrings["CHIComp01_21ConnectionString"].ConnectionString;
    }
    //--------- 取出  列表資料 ---------
    public SqlDataReader Select_HumOverTime(String SortColumn, int startRowIndex, int maximumRows, String mg_id, string OvertimeDate, string set_ClockDate)
    {
        PersonalLibrary.Common_Func cf = new PersonalLibrary.Common_Func();
        String sqlstr = "";
        SqlConnection objConn = new SqlConnection(Sql_ConnString);
        // The exact value "19110101" selects a date-range query. Any other value is treated as a
        // single date.
        if (set_ClockDate == "19110101")
        {
            DateTime Sdate = new DateTime();
            DateTime Edate = new DateTime();

            Sdate = cf.Get_SchoolYear();   //取今年的第一天
            Edate = DateTime.Now;              //今天為 end 

            // The bounds are sent as integers because OvertimeDate is compared as a number here.
            int S_date = cf.Date_2_Int(Sdate);
            int E_date = cf.Date_2_Int(Edate);

            // SELECT INTO with IDENTITY numbers each copied row from 1, so a page can later be
            // picked by RowNumber alone.
            sqlstr = "SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.OvertimeDate,c.BeginTime,c.EndTime,";
            sqlstr += "c.FieldCCount,c.HolidayCount INTO #temp0 ";

            // Only the ids "Admin" and "Oper" see every person's rows. Every other id is limited
            // to rows whose PersonID equals it.
            if (mg_id == "Admin" || mg_id == "Oper")
            {
                // Both branches end inside the WHERE clause, one of them with "and", so the date
                // condition appended next is always required.
                sqlstr += " From HumOverTime c where ";
            }
            else
            {
                sqlstr += " From HumOverTime c where ( c.PersonID = @mg_id ) and ";
            }

            sqlstr += " ( c.OvertimeDate between @Sdate and @Edate ) ";
            sqlstr += " ORDER BY c.OvertimeDate DESC ;";
             sqlstr += " SELECT * from #temp0 ";
             // startRowIndex is zero-based. For example, startRowIndex 20 and maximumRows 10 give
             // RowNumber 21 to 30.
             string pagesql = sqlstr + " where RowNumber Between " + (startRowIndex + 1).ToString() + " And " + (startRowIndex + maximumRows).ToString();    //分頁 - 只取出 ? 至 ? 筆..

            // The temp table is dropped in the same batch, after the page select, so each call
            // starts without it.
            pagesql += " ORDER BY OvertimeDate DESC; DROP TABLE #temp0 ";

            SqlCommand objCmd = new SqlCommand();
            objCmd.Connection = objConn;
            objCmd.CommandText = pagesql;

            // mg_id is added even when the text does not reference @mg_id, which avoids matching
            // the parameter list to the branch taken.
            objCmd.Parameters.AddWithValue("mg_id", mg_id);
            objCmd.Parameters.AddWithValue("Sdate", S_date);
            objCmd.Parameters.AddWithValue("Edate", E_date);

            objConn.Open();
            // CommandBehavior.CloseConnection closes the connection only when the caller closes
            // the returned reader.
            return objCmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
        else
        {
            string sqlstr2 = "";
            // Convert.ToInt32 turns a null value into 0 and throws FormatException for non-numeric
            // text. Leading zeros are dropped before the number is put into the SQL.
            sqlstr2 += " ( c.OvertimeDate = '" + (Convert.ToInt32(set_ClockDate)) + @"' ) ";


            sqlstr = "SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.OvertimeDate,c.BeginTime,c.EndTime,";
            sqlstr += "c.FieldCCount,c.HolidayCount INTO #temp0 ";
            if (mg_id == "Admin" || mg_id == "Oper")
            {
                sqlstr += " From HumOverTime c where ";
            }
            else
            {
                sqlstr += " From HumOverTime c where ( c.PersonID = @mg_id ) and ";
            }
            sqlstr += sqlstr2;
            sqlstr += " ORDER BY c.OvertimeDate DESC ;";
             sqlstr += " SELECT * from #temp0 ";
             string pagesql = sqlstr + " where RowNumber Between " + (startRowIndex + 1).ToString() + " And " + (startRowIndex + maximumRows).ToString();    //分頁 - 只取出 ? 至 ? 筆..

            pagesql += " ORDER BY OvertimeDate DESC; DROP TABLE #temp0 ";

            SqlCommand objCmd = new SqlCommand();
            objCmd.Connection = objConn;
            objCmd.CommandText = pagesql;

            // Only @mg_id is bound here, because the single date is written into the text.
            objCmd.Parameters.AddWithValue("mg_id", mg_id);

            objConn.Open();
            return objCmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
    //-------取得筆數 ----------
    public int GetCount_HumOverTime(String SortColumn, int startRowIndex, int maximumRows, String mg_id, string OvertimeDate, string set_ClockDate)
    {
        int totalrecords = 0;
        // The count is stored in the application cache, so the current request context is needed.
        HttpContext context = HttpContext.Current;
        PersonalLibrary.Common_Func cf = new PersonalLibrary.Common_Func();
        String sqlstr = "";
        SqlConnection objConn = new SqlConnection(Sql_ConnString);

        if (set_ClockDate == "19110101")
        {
            DateTime Sdate = new DateTime();
            DateTime Edate = new DateTime();

            Sdate = cf.Get_SchoolYear();   //取今年的第一天
            Edate = DateTime.Now;              //今天為 end 

            int S_date = cf.Date_2_Int(Sdate);
            int E_date = cf.Date_2_Int(Edate);

            sqlstr = "SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.OvertimeDate,c.BeginTime,c.EndTime,";
            sqlstr += "c.FieldCCount,c.HolidayCount INTO #temp0 ";

            if (mg_id == "Admin" || mg_id == "Oper")
            {
                sqlstr += " From HumOverTime c where ";
            }
            else
            {
                sqlstr += " From HumOverTime c where ( c.PersonID = @mg_id ) and ";
            }
            sqlstr += "( c.OvertimeDate between @Sdate and @Edate ) ";
            sqlstr += " ORDER BY c.OvertimeDate DESC ;";
            //---統計以上的總數----
            sqlstr += " SELECT Count(*)  from #temp0; ";
            sqlstr += " DROP TABLE #temp0 ";

            SqlCommand objCmd = new SqlCommand();
            objCmd.Connection = objConn;
            objCmd.CommandText = sqlstr;

            objCmd.Parameters.AddWithValue("mg_id", mg_id);
            objCmd.Parameters.AddWithValue("Sdate", S_date);
            objCmd.Parameters.AddWithValue("Edate", E_date);

            objConn.Open();

            // COUNT(*) returns an int, so the cast of the scalar result holds.
            totalrecords = (int)objCmd.ExecuteScalar();
            // No reader is returned here, so the command and connection are released before
            // returning.
            objCmd.Dispose();
            objConn.Close();
            // The cache key is fixed and shared by all requests and users. The method returns the
            // value read back from that entry.
            context.Cache["GetCount_HumOverTime"] = totalrecords;
            return (int)context.Cache["GetCount_HumOverTime"];
        }
        else
        {
            string sqlstr2 = "";
            // The same parsing rules as in Select_HumOverTime apply, so both methods reject the
            // same inputs.
            sqlstr2 += " ( c.OvertimeDate = '" + (Convert.ToInt32(set_ClockDate)) + @"' ) ";

            sqlstr = "SELECT IDENTITY(int, 1, 1) AS RowNumber, c.Flag,c.BillNO,c.RowNo,c.PersonID,c.OvertimeDate,c.BeginTime,c.EndTime,";
            sqlstr += "c.FieldCCount,c.HolidayCount INTO #temp0 ";

            if (mg_id == "Admin" || mg_id == "Oper")
            {
                sqlstr += " From HumOverTime c where ";
            }
            else
            {
                sqlstr += " From HumOverTime c where ( c.PersonID = @mg_id ) and ";
            }
            sqlstr += sqlstr2;
            sqlstr += " ORDER BY c.OvertimeDate DESC ;";

            //---統計以上的總數----
            sqlstr += " SELECT Count(*) from #temp0; ";
            sqlstr += " DROP TABLE #temp0 ";

            SqlCommand objCmd = new SqlCommand();
            objCmd.Connection = objConn;
            objCmd.CommandText = sqlstr;

            objCmd.Parameters.AddWithValue("mg_id", mg_id);

            objConn.Open();

            // When no rows match, the temp table is empty and the count is 0.
            totalrecords = (int)objCmd.ExecuteScalar();
            objCmd.Dispose();
            objConn.Close();
            context.Cache["GetCount_HumOverTime"] = totalrecords;
            return (int)context.Cache["GetCount_HumOverTime"];
        }
    }

}
