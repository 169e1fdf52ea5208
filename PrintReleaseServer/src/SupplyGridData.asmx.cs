/*
 * Serves the user list to a client-side grid through a script-callable web service. GetUsers
 * checks the session and loads every user through LoadUsers. It sorts the rows in a DataView,
 * copies only the requested page into Users objects and returns them with the total row count.
 * LoadUsers adds each user's summed count of type 1 and type 2 counters, and leaves out hidden
 * users unless asked to include them. Users and Jobs are flat records made only of public fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;

namespace PrintReleaseServer
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [ScriptService]
    public class SupplyGridData : System.Web.Services.WebService
    {


        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        /// <summary>
        /// The subquery sums Counters.Count per user for types 1 and 2. The left join keeps users
        /// with no counters, whose CopyCount is then null. The default query keeps only rows where
        /// hidden is 0, and ShowHidden drops that filter. Errors are swallowed, so the returned
        /// DataSet may contain no table.
        /// </summary>
        private DataSet LoadUsers( bool ShowHidden)
        {
            String cnnString = Application["connectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(cnnString);
            DataSet ds = new DataSet();

            try
            {
                myConnection.Open();

                string sqlCmd = @"SELECT * FROM Users LEFT JOIN  " +
                        "(SELECT Counters.UserID as tempUserId,SUM(Counters.Count) as CopyCount FROM Counters WHERE (Counters.CounterType=1 OR Counters.CounterType=2) GROUP BY Counters.UserID) temp " +
                        "ON temp.tempUserId=users.userid WHERE hidden =0 ORDER BY users.UserName";

                if (ShowHidden)
                {
                   sqlCmd = @"SELECT * FROM Users LEFT JOIN  " +
                        "(SELECT Counters.UserID as tempUserId,SUM(Counters.Count) as CopyCount FROM Counters WHERE (Counters.CounterType=1 OR Counters.CounterType=2) GROUP BY Counters.UserID) temp " +
                        "ON temp.tempUserId=users.userid ORDER BY users.UserName";

                }


                SqlDataAdapter dscmd= new SqlDataAdapter(sqlCmd, myConnection);

                dscmd.Fill(ds, "Users");


               

            }
            catch (Exception)
            {
            }
            finally
            {
                myConnection.Close();
            }
            
            return ds;
        }

        /// <summary>
        /// EnableSession makes Session available to this method, which the login check needs.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public ComponentArt.Web.UI.GridWebServiceSelectResponse GetUsers(ComponentArt.Web.UI.GridWebServiceSelectRequest request)
        {
            // as on the Users page, a caller that is not logged in is sent to the login page and gets no users
            if (!bool.Parse(Session["Active"].ToString()))
            {
                // The redirect sits outside the try, so the ThreadAbortException it throws is not
                // caught and ends the call.
                Context.Response.Redirect("Login.aspx", true);
            }

            ComponentArt.Web.UI.GridWebServiceSelectResponse result = new ComponentArt.Web.UI.GridWebServiceSelectResponse();
            
            try
            {
                // CustomParameter carries the show-hidden flag as "true" or "false". An empty
                // value returns no items and a count of 0, and text that bool.Parse rejects
                // reaches the same empty result through the catch.
                if (request.CustomParameter.Length > 0)
                {
                    bool showHidden = bool.Parse(request.CustomParameter);


                    DataSet data = LoadUsers(showHidden);

                    DataView usersView = data.Tables[0].DefaultView;

                    if (request.SortField != "")
                    {
                        // The sort is built by joining the field and the order, such as "UserName
                        // DESC". A field that is not a column of the table throws, and the catch
                        // returns an empty result.
                        usersView.Sort = request.SortField + " " + request.SortOrder;
                    }

                    List<Users> users = new List<Users>();
                  

                    int firstRecord;

                    int PageSize = request.PageSize;

              
                    // The page is taken as a slice of the sorted view. With page index 2 and page
                    // size 20 it covers rows 40 to 59, and the Math.Min bound stops at row 44 when
                    // the view has 45 rows.
                    firstRecord = request.CurrentPageIndex*PageSize;
                    for (int i = firstRecord; i < Math.Min(firstRecord + PageSize, usersView.Count); i++)
                    {
                        Users user = new Users();
                        user.UserID = (Int32)usersView[i]["UserID"];
                        user.UserName = usersView[i]["UserName"].ToString();
                        user.PIN = usersView[i]["PIN"].ToString();
                        user.CardSerialNumber = usersView[i]["CardSerialNumber"].ToString();
                        user.IsGroup = (bool)usersView[i]["IsGroup"];
                        user.PagesPrinted = (Int32)usersView[i]["PagesPrinted"];
                        user.JobsPrinted = (Int32)usersView[i]["JobsPrinted"];
                        try
                        {
                            // A user with no counters has a DBNull CopyCount, and the failed cast
                            // sets it to 0.
                            user.CopyCount = (Int32)usersView[i]["CopyCount"];
                        }
                        catch (Exception)
                        {
                            user.CopyCount = 0;
                        }
                       
                        user.FullName = usersView[i]["FullName"].ToString();
                        user.LastPrintDate = usersView[i]["LastPrintDate"].ToString();
                        user.Hidden = (bool)usersView[i]["Hidden"];
                        

                        users.Add(user);
                    }
                    // Set the paged data as the Items collection in result 
                    result.Items = users;

                    // Set the total record count
                    result.RecordCount = usersView.Count;
                }
                else
                {
                    result.Items = null;
                    result.RecordCount = 0;
                }
            }
            catch (Exception)
            {
                // Any failure, including LoadUsers returning a DataSet with no table, yields null
                // items and a count of 0.
                result.Items = null;
                result.RecordCount = 0;
            }



            return result;
        }//GetUsers


        //*********************************************************************
        //  Class Users
        //*********************************************************************
        public class Users
        {
            /// <summary>
            /// Public fields rather than properties hold one user row; the script serializer writes
            /// public fields into the JSON sent to the grid.
            /// </summary>
            public Int32 UserID;
            public string UserName;
            public string PIN;
            public string CardSerialNumber;
            public bool IsGroup;
            public Int32 PagesPrinted;
            public Int32 JobsPrinted;
            public Int32 CopyCount;
            public string FullName;
            public string LastPrintDate;
            public bool Hidden;
             
        }//End Users Class

        //*********************************************************************
         //  Class Jobs
         //*********************************************************************
        public class Jobs
        {
            /// <summary>
            /// Flat record of one print job, carrying the name and MAC address of its device
            /// alongside the job data.
            /// </summary>
            public Int32 JobID;
            public Int32 UserID;
            public string JobName;
            public string Printer;
            public string Machine;
            public Int32 Pages;
            public Int32 ActionType;
            public string ActionDate;
            public string DeviceName;
            public string DeviceMACAddress;
            public Int32 Size;

        }//Class Jobs



    }
}
