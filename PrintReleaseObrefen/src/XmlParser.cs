/*
 * Parses XML replies, each wrapped in a momeai element whose message attribute names the kind of
 * reply. Each method uses a forward-only XmlTextReader and scans until it meets that element. Only
 * when the message matches its own kind does a method read on for the elements it needs.
 * UserIdentificationResult updates the LogonDetails of the device stored in
 * ApplicationSettings.devices under the reply's macAddress. ReadLanguageStrings replaces the table
 * in ApplicationSettings.langStrings under the reply's deviceid. Outcomes come back as different
 * sentinels per method (a Result type, null, "Fail", or "" after an exception), and all name
 * matching ignores case.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Web;using System.IO;
using System.Text;using System.Xml;using PrintRelease;

public class XMLParser
{
	public XMLParser()
	{
	}
        
    // Returns the type of Login as Result Type
    public static String UserIdentificationResult(String input) {
        try
        {
            Dictionary<string, string> printerProperties =
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            String UserId = "";
            using (XmlTextReader reader = new XmlTextReader(new StringReader(input)))
            {
                // A null XmlResolver stops the reader from fetching external DTDs or entities
                // named in the input. Every parser here sets it before reading.
                reader.XmlResolver = null;
                String message = "";                
                String device = "";
                while (reader.Read()) {
                    // Name also matches the closing momeai tag, where attribute lookups return
                    // null. That resets message to null, so the null check below keeps the Equals
                    // calls from running on it.
                    if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                    {
                        message = reader["message"];
                        String deviceId = reader["deviceid"];
                        device = reader["macAddress"];
                    }
                    // message starts as "" and stays so until the momeai element is read. The
                    // Equals checks therefore fail quietly for any nodes before it.
                    if (message != null)
                    {
                        #region Message_Specific
                        if(message.Equals("UserIdentificationResult", StringComparison.InvariantCultureIgnoreCase) || message.Equals("AutoLearnResults", StringComparison.InvariantCultureIgnoreCase)) {
                            DeviceInformation dev = new DeviceInformation();

                            // TryGetValue overwrites the freshly built dev. For a MAC address that
                            // is not a key, a standard dictionary writes null, the getLogonDetails
                            // call throws, and the catch returns "".
                            ApplicationSettings.devices.TryGetValue(device, out dev);

                            // This is the stored device's own LogonDetails object, so the setters
                            // below change that entry directly.
                            LogonDetails logondetails = dev.getLogonDetails();
                            while (reader.Read()) {
                                if (reader.Name.Equals("User", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The id is stored even if a failing Result follows. In that
                                    // case the method returns the Result type instead of this id.
                                    UserId = reader["id"];
                                    logondetails.setUserID(UserId);
                                    String name = "";
                                    String email = "";
                                    string forceccselection = ""; // String to hold info from MoMEAI message.
                                    // This loop reads to the end of the User element, so a
                                    // Result element after it is still seen below.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("User", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            break;
                                        }

                                        if (reader.Name.Equals("name", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // ReadString returns the element's text and leaves the
                                            // reader on its end tag, so the next Read moves past
                                            // it.
                                            name = reader.ReadString();
                                            logondetails.setFullName(name);
                                        }

                                        if (reader.Name.Equals("email", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            email = reader.ReadString();
                                            logondetails.setEmail(email);
                                        }

                                        // Look for <forceccselection>
                                        if (reader.Name.Equals("forceccselection", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            forceccselection = reader.ReadString();
                                            logondetails.setForceCCSelection(forceccselection);
                                        }
                                        
                                        if (printerProperties.ContainsKey(reader.Name))
                                        {
                                            printerProperties[reader.Name] = reader.ReadString();
                                        }
                                    }
                                    // Re-stores dev under the same MAC address key once the User
                                    // element has been read. dev already carries the updated
                                    // LogonDetails.
                                    ApplicationSettings.devices.Remove(device);
                                    ApplicationSettings.devices.Add(device, dev);
                                }
                                //If result is other than SUCCESS Break and return with the result type
                                if (reader.Name.Equals("Result", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The first Result met ends parsing: its type attribute is
                                    // returned and its text is saved as the error message. For
                                    // example, <Result type="SUCCESS">ok</Result> returns
                                    // "SUCCESS" and stores "ok". A User element placed after the
                                    // Result is never read.
                                    string resultType = reader["type"];
                                    logondetails.setErrorMsg(reader.ReadString());
                                    return resultType;
                                }
                            }                            
                        }
                        #endregion
                        
                    }
                }                
            }
            // Reached only when no Result element appears. It returns the last User id read, or ""
            // if there was none.
            return UserId;
        }
        catch (Exception)
        {
            return "";
            //fallout gracefully
        }            
    }
    
    /// <summary>
    /// Returns the type attribute of the first Result after a LoginResultWithBudget message. It
    /// returns null when the reply has no such Result and "" if parsing throws. No other part of
    /// the reply is read.
    /// </summary>
    public static String LoginResultWithBudget(String input)
    {
        try
        {
            using (XmlTextReader reader = new XmlTextReader(new StringReader(input)))
            {
                reader.XmlResolver = null;
                String message = "";
                String deviceId = "";
                while (reader.Read()) {
                    if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                    {
                        message = reader["message"];
                        deviceId = reader["deviceid"];
                    }
                    if (message != null)
                    {

                        #region Message_Specific
                        if (message.Equals("LoginResultWithBudget", StringComparison.InvariantCultureIgnoreCase))
                        {
                            while (reader.Read())
                            {
                                //If result is other than SUCCESS Break and return with the result type
                                if (reader.Name.Equals("Result", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return reader["type"];
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            return null;
        }
        catch (Exception)
        {
            return "";
            //fallout gracefully
        }
    }
    
    /// <summary>
    /// Collects each string element's code attribute and text into a new table and stores it under
    /// the reply's deviceid. It returns null on success and "" if parsing throws.
    /// </summary>
    public static String ReadLanguageStrings(String input)
    {
        try
        {
            using (XmlTextReader reader = new XmlTextReader(new StringReader(input)))
            {
                reader.XmlResolver = null;
                String message = "";
                String deviceId = "";

                var langStrings = new Dictionary<string, string>();

                while (reader.Read()) {
                    if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                    {
                        message = reader["message"];
                        deviceId = reader["deviceid"];
                    }
                    if (message != null)
                    {

                        #region Message_Specific
                        if (message.Equals("SendLanguageStrings", StringComparison.InvariantCultureIgnoreCase))
                        {
                            while (reader.Read())
                            {
                                if (reader.Name.Equals("string", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    String code = "";
                                    String label = "";

                                    code = reader["code"];
                                    label = reader.ReadString();

                                    // A repeated code, or a string element with no code attribute,
                                    // makes Dictionary.Add throw. The catch then returns "" and no
                                    // table is stored for this device.
                                    langStrings.Add(code, label);
                                }
                            }
                        }
                        #endregion
                    }
                }

                // Remove followed by Add replaces any table already held for this device, so the
                // latest reply's strings win.
                if(!ApplicationSettings.langStrings.ContainsKey(deviceId))
                {
                    ApplicationSettings.langStrings.Add(deviceId,langStrings);
                }
                else
                {
                    ApplicationSettings.langStrings.Remove(deviceId);
                    ApplicationSettings.langStrings.Add(deviceId, langStrings);
                }
            }
            return null;
        }
        catch (Exception)
        {
            return "";
            //fallout gracefully
        }
    }    
    
    //Reads the Job List 
    public static List<ApplicationSettings.JOB_INFO> GetJobListResult(String inputXML, out int totalElements)
    {
        // Created before the try, so the jobs parsed before an exception are still returned.
        List<ApplicationSettings.JOB_INFO> joblist = new List<ApplicationSettings.JOB_INFO>();
        // Stays 0 unless a PrintJobs element is reached.
        totalElements = 0;
        try
        {
            using (XmlTextReader reader = new XmlTextReader(new StringReader(inputXML)))
            {
                reader.XmlResolver = null;
                String message = "";
                while (reader.Read()) {
                    if (reader.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        message = reader["message"];
                        String deviceId = reader["deviceid"];
                    }
                    // IsNullOrEmpty lets the null message set at the closing MOMEAI tag pass
                    // harmlessly.
                    if (!string.IsNullOrEmpty(message) && message.Equals("GetJobListResult", StringComparison.InvariantCultureIgnoreCase))
                    {
                        while (reader.Read()) {
                            if (reader.Name.Equals("PrintJobs", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // If either attribute is missing, ToString throws and parsing ends
                                // with the list still empty.
                                int numElements = int.Parse(reader["numElements"].ToString());
                                // Taken from the attribute, not from joblist.Count, so it can
                                // differ from the number of jobs actually returned.
                                totalElements = int.Parse(reader["totalElements"].ToString());
                                while (reader.Read()) {
                                    if (reader.Name.Equals("PrintJob", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        ApplicationSettings.JOB_INFO jobListInformation = new ApplicationSettings.JOB_INFO();//jobs current
                                        jobListInformation.JobId = reader["id"];
                                        // Reads the job's child elements until the next node named
                                        // PrintJob, normally the job's closing tag. It then adds
                                        // the job and leaves this loop.
                                        while (reader.Read())
                                        {
                                            if (reader.Name.Equals("User", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                jobListInformation.pUserName = reader.ReadString();
                                            }

                                            if (reader.Name.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                jobListInformation.pDocument = reader.ReadString();
                                            }
                                            if (reader.Name.Equals("Format", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                jobListInformation.Format = reader.ReadString();
                                            }
                                            if (reader.Name.Equals("Pages", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // uint.Parse throws on a non-numeric or negative
                                                // page count. That ends parsing and returns only the
                                                // jobs added before this one.
                                                jobListInformation.TotalPages = uint.Parse(reader.ReadString());

                                            }
                                            if (reader.Name.Equals("Color", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                jobListInformation.Color = reader.ReadString();
                                            }
                                            if (reader.Name.Equals("Price", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                jobListInformation.Price = reader.ReadString();
                                            }
                                            //submitted will contain job received time.
                                            if (reader.Name.Equals("Submitted", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                jobListInformation.Submitted = reader.ReadString();
                                            }
                                            if (reader.Name.Equals("PrintJob", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                joblist.Add(jobListInformation);
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The PrintJob loop above stops only at the end of the input. This
                                // break and the one below then leave the enclosing loops.
                                break;//to break the first while loop once end of printjob have been reached
                            }
                        }
                        break;
                    }
                }
            }
        }
        catch (Exception)
        {
            //fallout gracefully
        }
        return joblist;
    }
    
    //Parses the LogOut result
    public static String LogoutResult(String input)
    {
        try
        {
            using (XmlTextReader reader = new XmlTextReader(new StringReader(input)))
            {
                reader.XmlResolver = null;
                String message = "";
                String deviceId = "";

                while (reader.Read()) {
                    if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                    {
                        message = reader["message"];
                        deviceId = reader["deviceid"];
                        String device = reader["macAddress"];
                    }
                    // The null check is needed because the closing momeai tag sets message to
                    // null.
                    if (message != null && message.Equals("LogoutResult", StringComparison.InvariantCultureIgnoreCase))
                    {
                        while (reader.Read()) {
                            if (reader.Name.Equals("Result", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return reader["type"];
                            }
                        }
                    }
                }
            }
            // "Fail" means the reply held no Result after a LogoutResult message, which differs
            // from the "" returned when parsing throws.
            return "Fail";
        }
        catch (Exception)
        {
            return "";
            //fallout gracefully
        }
    }
    
    public static void ReleaseJobListResult(String inputXML)
    {
    }
}
