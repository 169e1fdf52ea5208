/*
 * Answers a request from a device panel by finding which registered device the caller is and
 * writing back a progress dialog that sends the panel to its next page: login, print queue, a
 * second pass of this page, or quit. Requests share state through Application-level dictionaries:
 * "MacByIP" maps IP to MAC; "DeviceList", "ActiveUsers" and "DeviceCapabilities" are keyed by MAC;
 * "LangByID" is keyed by device ID; "LangStrings" is keyed by language code. Config drives the
 * flow. ProcessLang reduces the posted language to a code, LangStrings loads that language's
 * strings from the device's server when they are not cached, and GetLangString supplies the dialog
 * text. Each method catches its own exceptions and returns null or an empty result, or writes
 * nothing, instead of raising an error page.
 */
namespace RenreRia {
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Web;
    using System.Web.Caching;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Web.Profile;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    
    /// <summary>
    /// Implementing IRequiresSessionState tells ASP.NET to load read-write session state for this
    /// page's requests.
    /// </summary>
    public class Configuration : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
            /// <summary>
            ///DefaultProfile 的自定义属性方法
            ///</summary>
            protected System.Web.Profile.DefaultProfile Profile {
                get {
                    // The cast throws InvalidCastException if the configured profile provider
                    // yields a type other than DefaultProfile.
                    return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
                }
            }
            
            /// <summary>
            ///Application 的自定义属性方法
            ///</summary>
            protected Global ApplicationInstance {
                get {
                    // Works only when the application class in Global.asax is Global; any other
                    // type makes this cast throw.
                    return ((Global)(this.Context.ApplicationInstance));
                }
            }

        /// <summary>
        /// Builds at most one dialog per request and writes it straight to Response. Lookup order
        /// matters: MAC from IP, then device entry and active user by MAC, then language strings,
        /// then a branch on device status and user state. Any exception in a branch ends the method
        /// with nothing written.
        /// </summary>
        protected void Config()
        {
            try {
                string physicalAppPath = this.Request.PhysicalApplicationPath;
                try {
                    // The caller's IP address is the key into the application-wide "MacByIP"
                    // map.
                    string ipAddress = this.Request.UserHostAddress;
                    string MACADDRESS = "";
                    // A non-empty RETRIES means this page has already sent the panel back to
                    // itself once. int.Parse throws on non-numeric text, and the outer catch then
                    // ends the request silently.
                    string retries = this.Request.Form["RETRIES"];
                    string lang = this.Request.Form["LANG"];
                    string shortLang = "";
                    string upper = "";
                    // upper receives the language code: LANG "en-US" gives "EN", "de" gives "DE",
                    // and a missing LANG makes ProcessLang fall back to "EN". shortLang is passed
                    // by value, so it stays empty here.
                    this.ProcessLang(lang, out upper, shortLang);
                    int nretries = 0;
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    string host = this.Request.ServerVariables["SERVER_NAME"];

                    if (!string.IsNullOrEmpty(retries))
                    {
                        nretries = int.Parse(retries);
                    }
                    
                    // The cached mapping is tried first. InfoCollecter is asked only when the IP
                    // has no entry or the lookup failed.
                    MACADDRESS = this.GetMacByIP(ipAddress);
                    if (string.IsNullOrEmpty(MACADDRESS))
                    {
                        MACADDRESS = InfoCollecter.GetDeviceMac(ipAddress);
                        if (string.IsNullOrEmpty(MACADDRESS))
                        {
                            // No language strings can be loaded without a device, so this dialog
                            // uses fixed English text and an empty parameter set.
                            string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Quit.aspx", "Unable to retrieve MAC Address", "02", parameters);
                            this.Response.Write(strProgressDialog);
                            return;
                        }
                    }
                    
                    // The device entry is read by position. Index 0 is a status compared with
                    // "OK", index 1 is sent as DEVICEID and used in requests, and index 2 is the
                    // address that WebRequestHandler.SendRequest is given. A null list means the
                    // MAC is not registered and leads to the retry-or-quit branch below.
                    List<string> device = this.GetDeviceList(MACADDRESS);
                    // This is null when the active-user table is empty or has no entry for this
                    // MAC. That null case sends the panel to Login.aspx.
                    Dictionary<string, string> user = this.GetActiveUsers(MACADDRESS);
                  
                    if (device != null)
                    {
                       

                        // This must run before GetLangString so the cache holds this language. If
                        // the fetch fails, dicLang stays empty and the first dicLang lookup below
                        // throws KeyNotFoundException, which the empty catch absorbs, so no dialog
                        // is written.
                        this.LangStrings(upper, MACADDRESS);
                        Dictionary<string, string> dicLang = this.GetLangString(upper);
                        

                        try
                        {
                            // A status other than "OK" sends the panel back to this page with
                            // RETRIES=1. If the status is still not "OK" on that retry, the app
                            // quits, as the retry branch below does for a device not found.
                            if (device[0].ToUpper().Equals("OK"))
                            {
                                
                                    // With no active-user entry, the panel goes straight to
                                    // Login.aspx with only DEVICEID.
                                    if (user != null)
                                    {
                                        
                                        // The userid test ignores case, so "unknown" and "Unknown"
                                        // take this branch too.
                                        if (user["userid"].ToUpper().Equals("UNKNOWN"))
                                        {

                                            // A "remove" key marks the session for ending. The
                                            // server is told to log the user out, the ActiveUsers
                                            // entry is dropped, and the panel returns to login.
                                            if (user.ContainsKey("remove"))
                                            {

                                                string logoutRequest = ContentBuilder.CreateLogout(device[1], user["userid"]);
                                                string logoutResult = WebRequestHandler.SendRequest(logoutRequest, device[2]);
                                                XMLParser.LogoutResult(logoutResult, MACADDRESS);
                                                this.RemoveActiveUsers(MACADDRESS);
                                                parameters.Add("DEVICEID", device[1]);
                                                string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Login.aspx", dicLang["45025"], "01", parameters);
                                                this.Response.Write(strProgressDialog);
                                            }

                                            else
                                            {
                                                parameters.Add("DEVICEID", device[1]);
                                                // USERUNKNOWN=TRUE travels to Login.aspx along with
                                                // the device ID when an unknown user has no removal
                                                // flag.
                                                parameters.Add("USERUNKNOWN", "TRUE");
                                                string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Login.aspx", dicLang["45025"], "01", parameters);
                                                this.Response.Write(strProgressDialog);
                                            }

                                        }

                                        else if (user.ContainsKey("remove"))
                                        {

                                            // A named user flagged for removal follows the same
                                            // logout sequence as the unknown-user case: server
                                            // logout, local entry removed, back to login.
                                            string logoutRequest = ContentBuilder.CreateLogout(device[1], user["userid"]);
                                            string logoutResult = WebRequestHandler.SendRequest(logoutRequest, device[2]);
                                            XMLParser.LogoutResult(logoutResult, MACADDRESS);
                                            this.RemoveActiveUsers(MACADDRESS);
                                            parameters.Add("DEVICEID", device[1]);
                                            string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Login.aspx", dicLang["45025"], "01", parameters);
                                            this.Response.Write(strProgressDialog);

                                        }
                                        else
                                        {
                                            // This is an empty list when the MAC has no
                                            // capabilities entry, so the check fails and the panel
                                            // goes to login. If the call returns null on an
                                            // exception, Contains throws and the empty catch ends
                                            // the request.
                                            List<string> capabilities = this.GetCapabilities(MACADDRESS);
                                            if (capabilities.Contains("CardReader"))
                                            {
                                                string cardStatus = "";
                                                // TryGetValue sets cardStatus to null on a miss, so
                                                // it is reset to "" before ToUpper is called.
                                                if (!user.TryGetValue("cclogin", out cardStatus))
                                                {
                                                    cardStatus = "";
                                                }
                                                // A "cclogin" value of "OK" goes straight to the
                                                // print queue without contacting the server.
                                                if (cardStatus.ToUpper().Equals("OK"))
                                                {
                                                    parameters.Add("DEVICEID", device[1]);
                                                    string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "PrintQueue.aspx", dicLang["45025"], "01", parameters);
                                                    this.Response.Write(strProgressDialog);
                                                }
                                                else
                                                {
                                                    // Otherwise the server is asked to log in this
                                                    // userid at this device. True leads to
                                                    // PrintQueue.aspx, and false leads to Quit.aspx with
                                                    // string "45020".
                                                    string loginRequest = ContentBuilder.CreateAttemptLoginWith(user["userid"], device[1]);
                                                    string loginResult = WebRequestHandler.SendRequest(loginRequest, device[2]);
                                                    bool logged = XMLParser.LoginResultWithBudget(loginResult, MACADDRESS);
                                                    if (logged)
                                                    {
                                                        parameters.Add("DEVICEID", device[1]);
                                                        string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "PrintQueue.aspx", dicLang["45025"], "01", parameters);
                                                        this.Response.Write(strProgressDialog);
                                                    }
                                                    else
                                                    {
                                                        parameters.Add("DEVICEID", device[1]);
                                                        string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Quit.aspx", dicLang["45020"], "01", parameters);
                                                        this.Response.Write(strProgressDialog);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                parameters.Add("DEVICEID", device[1]);
                                                string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Login.aspx", dicLang["45025"], "01", parameters);
                                                this.Response.Write(strProgressDialog);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        parameters.Add("DEVICEID", device[1]);
                                        string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Login.aspx", dicLang["45025"], "01", parameters);
                                        this.Response.Write(strProgressDialog);
                                    }
                            }
                            else if (nretries > 0)
                            {
                                // Second pass with a non-OK status: the panel is told to quit
                                // instead of being sent back again.
                                string strQuitApp = RenreRia.ContentBuilder.QuitApp();
                                this.Response.Write(strQuitApp);
                            }
                            else
                            {
                                parameters.Add("RETRIES", "1");
                                string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Configuration.aspx", dicLang["45025"], "02", parameters);
                                this.Response.Write(strProgressDialog);
                            }
                        }
                        catch(Exception)
                        {
                        }
                        
                    }
                    else
                    {
                        try
                        {
                            // Device not registered. On the second pass the app quits; on the
                            // first pass the panel is sent back here once with RETRIES=1.
                            if (nretries > 0)
                            {
                                parameters.Clear();
                                string strQuitApp = RenreRia.ContentBuilder.QuitApp();
                                this.Response.Write(strQuitApp);
                                
                            }
                            else
                            {
                                // LangStrings is not called on this path, so strings exist only if
                                // an earlier request cached this language. A null result from
                                // GetLangString makes Count throw, and the catch below absorbs it.
                                Dictionary<string, string> dicLang = this.GetLangString(upper);
                                if (dicLang.Count > 0)
                                {
                                    parameters.Clear();
                                    parameters.Add("RETRIES", "1");
                                    string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Configuration.aspx", dicLang["45020"], "02", parameters);
                                    this.Response.Write(strProgressDialog);
                                }
                                else
                                {
                                    parameters.Clear();
                                    parameters.Add("RETRIES", "1");
                                    // With no cached strings, this fixed English text goes to
                                    // Quit.aspx even though RETRIES=1 is still added to the
                                    // parameters.
                                    string strProgressDialog = RenreRia.ContentBuilder.CreateProgressDialog(host, "Quit.aspx", "Error: Print Server not found", "02",  parameters);
                                    this.Response.Write(strProgressDialog);
                                }
                            }
                        }
                        catch (System.Exception _e)
                        {
                            string error = _e.Message + System.Environment.NewLine + _e.Source + System.Environment.NewLine + _e.StackTrace + System.Environment.NewLine + _e.TargetSite;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                }
                

                

            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
            }
        }

        /// <summary>
        /// Asks for the string-id lists {45000} and {45070} in the given language, using the device
        /// entry for this MAC. An empty code does nothing. A device ID that already has a language
        /// keeps it, so the first language seen for a device stays recorded. An unregistered MAC
        /// makes device[1] throw, and the catch ends the call with nothing cached.
        /// </summary>
        protected void LangStrings(string upper, string macAddress)
        {
            List<int> langNumbers = new List<int>();
            langNumbers.Add(45000);

            List<int> osLang = new List<int>();
            osLang.Add(45070);
            try
            {
                List<string> device = this.GetDeviceList(macAddress);
                // A null or empty result means no language has been recorded for this device ID
                // yet.
                string osLangString = this.GetLangByID(device[1]);
                if (!string.IsNullOrEmpty(upper))
                {
                    if (string.IsNullOrEmpty(osLangString))
                    {
                        this.AddToLangByID(device[1], upper);
                    }
                    // The server is contacted only when GetLangString finds no cached entry for
                    // this code. An existing entry, even a partial one, is reused as is.
                    Dictionary<string, string> langStrings = GetLangString(upper);
                    if (langStrings.Count == 0)
                    {
                        string reqLang = RenreRia.ContentBuilder.CreateGetLanguageStrings(device[1], upper, langNumbers, osLang);
                        string getLanguages = WebRequestHandler.SendRequest(reqLang, device[2]);
                        Dictionary<string, string> dic = RenreRia.XMLParser.GetLangResult(getLanguages);
                        this.AddToLangString(upper, dic);
                    }
                }


            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
            }
        }


        /// <summary>
        /// Works like the MAC-based overload, but reads "DeviceID" and "Server" from the given
        /// dictionary and writes into Application["LangStrings"] directly instead of through
        /// AddToLangString. A missing key, or a missing "LangStrings" table, throws and is
        /// swallowed.
        /// </summary>
        protected void LangStrings(string upper, Dictionary<string, string> deviceInfo)
        {
            List<int> langNumbers = new List<int>();
            langNumbers.Add(45000);

            List<int> osLang = new List<int>();
            osLang.Add(45070);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
               
                if (!string.IsNullOrEmpty(upper))
                {
                    Dictionary<string, Dictionary<string, string>> langStrings = (Dictionary <string, Dictionary<string, string>>)this.Application["LangStrings"];
                    // Both branches send the same request. The outer test only separates an empty
                    // cache from one that lacks this code.
                    if (langStrings.Count > 0)
                    {
                        if (!langStrings.ContainsKey(upper))
                        {
                            string reqLang = ContentBuilder.CreateGetLanguageStrings(deviceInfo["DeviceID"], upper, langNumbers, osLang);
                            string getLanguages = WebRequestHandler.SendRequest(reqLang,deviceInfo["Server"]);
                            // GetLangResult fills dic through the ref parameter. dic is then
                            // stored under the code as a whole.
                            XMLParser.GetLangResult(getLanguages, ref dic);
                            langStrings.Add(upper, dic);

                            this.Application.Lock();
                            this.Application["LangStrings"] = langStrings;
                            this.Application.UnLock();
                        }
                    }
                    else
                    {
                        string reqLang = ContentBuilder.CreateGetLanguageStrings(deviceInfo["DeviceID"], upper, langNumbers, osLang);
                        string getLanguages = WebRequestHandler.SendRequest(reqLang, deviceInfo["Server"]);
                        XMLParser.GetLangResult(getLanguages, ref dic);
                        langStrings.Add(upper, dic);
                        this.Application.Lock();
                        this.Application["LangStrings"] = langStrings;
                        this.Application.UnLock();
                    }
                }


            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
            }
        }

        /// <summary>
        /// Keeps the first two characters of a longer code and upper-cases the result: "pt-BR"
        /// gives "PT", "fr" gives "FR", and "" gives "". A null lang throws on Length, and the
        /// catch sets "EN", which is why callers never see upper unassigned.
        /// </summary>
        protected void ProcessLang(string lang, out string upper, string shortLang)
        {
            try
            {
                if (lang.Length > 2)
                {
                    shortLang = lang.Substring(0, 2);
                    upper = shortLang.ToUpper();
                }
                else
                {
                    upper = lang.ToUpper();
                }
            }
            catch (Exception ex)
            {
                upper = "EN";
                string error = ex.Message + System.Environment.NewLine + ex.Source + System.Environment.NewLine + ex.StackTrace + System.Environment.NewLine + ex.TargetSite;
            }
        }

        /// <summary>
        /// Returns Application["HPServer"] as a string. It returns null when that entry is absent,
        /// and also when the entry is not a string, because the cast then throws and the catch
        /// returns null.
        /// </summary>
        protected string GetHPServer()
        {
            try
            {
                string server = "";
                this.Application.Lock();
                string hpserver = (string)this.Application["HPServer"];
                string port = (string)this.Application["HPServerPort"];
                this.Application.UnLock();
                server = hpserver;
                return server;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Returns the MAC for an IP key, or null when the key is absent. It also returns null when
        /// "MacByIP" is not in Application state, because ContainsKey on the null cast throws.
        /// </summary>
        protected string GetMacByIP(string key)
        {
            try
            {
                string macAddress = null;

                this.Application.Lock();
                Dictionary<string, string> dic = (Dictionary<string, string>)this.Application["MacByIP"];
                this.Application.UnLock();

                if (dic.ContainsKey(key))
                {
                    macAddress = dic[key];
                }

                return macAddress;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller that changes it changes the
        /// shared entry. It returns null for an unknown MAC or a missing table.
        /// </summary>
        protected List<string> GetDeviceList(string key)
        {
            try
            {
                List<string> profile = null;

                this.Application.Lock();
                Dictionary<string, List<string>> dic = (Dictionary<string, List<string>>)this.Application["DeviceList"];
                this.Application.UnLock();
                if (dic.ContainsKey(key))
                {
                    profile = dic[key];
                }
                return profile;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// The lock stays held through the whole lookup and is released in finally on every path,
        /// including both return statements. An empty table and a missing key both yield null.
        /// </summary>
        protected Dictionary<string, string> GetActiveUsers(string key)
        {
            try
            {
                Dictionary<string, string> user = null;
                
                this.Application.Lock();
                Dictionary<string, Dictionary<string, string>> dic = (Dictionary<string, Dictionary<string, string>>)this.Application["ActiveUsers"];
                if (dic.Count > 0)
                {
                    if (dic.ContainsKey(key))
                    {
                        user = dic[key];
                    }

                    return user;
                }
                else
                {
                    return null;
                }

                
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                return null;
            }
            finally
            {
                this.Application.UnLock();
            }
        }

        /// <summary>
        /// The entry is removed under the lock. A key that is not present is ignored, and the same
        /// dictionary instance is stored back.
        /// </summary>
        protected void RemoveActiveUsers(string key)
        {
            this.Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> dic = (Dictionary<string, Dictionary<string, string>>)this.Application["ActiveUsers"];
                if (dic.ContainsKey(key))
                {
                    dic.Remove(key);
                }

                this.Application["ActiveUsers"] = dic;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
            }
            finally
            {
                this.Application.UnLock();
            }
        }

        /// <summary>
        /// Stores or replaces the language code for a device ID. Removing and then adding has the
        /// same result as assigning dic[key] = data.
        /// </summary>
        protected void AddToLangByID(string key, string data)
        {
            this.Application.Lock();
            try
            {
                
                Dictionary<string, string> dic = (Dictionary<string, string>)this.Application["LangByID"];
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, data);
                }
                else
                {
                    dic.Remove(key);
                    dic.Add(key, data);
                }

                this.Application["LangByID"] = dic;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
            }
            finally
            {
                this.Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the recorded language for a device ID, or null when none is stored or the
        /// "LangByID" table is missing.
        /// </summary>
        protected string GetLangByID(string key)
        {
            try
            {
                string lang = null;
                this.Application.Lock();
                Dictionary<string, string> dic = (Dictionary<string, string>)this.Application["LangByID"];
                this.Application.UnLock();
                if (dic.ContainsKey(key))
                {
                    lang = dic[key];
                }
                
                return lang;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Returns an empty dictionary when the code is not cached, and null only when the lookup
        /// throws. Callers use Count to tell a cached language from an uncached one.
        /// </summary>
        protected Dictionary<string, string> GetLangString(string key)
        {
            try
            {
                Dictionary<string, string> langStrings = new Dictionary<string, string>();
                this.Application.Lock();
                Dictionary<string, Dictionary<string, string>> dic = (Dictionary<string, Dictionary<string, string>>)this.Application["LangStrings"];
                this.Application.UnLock();
                if (dic.ContainsKey(key))
                {
                    langStrings = dic[key];
                }
                return langStrings;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Stores or replaces a language's string table under its code. Data fetched later for the
        /// same code overwrites the earlier table instead of merging with it.
        /// </summary>
        protected void AddToLangString(string key, Dictionary<string, string> data)
        {
            this.Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> dic = (Dictionary<string, Dictionary<string, string>>)this.Application["LangStrings"];
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, data);
                }
                else
                {
                    dic.Remove(key);
                    dic.Add(key, data);
                }
                this.Application["LangStrings"] = dic;
                this.Application.UnLock();
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
            }
            finally
            {
                this.Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the capability names for a MAC. The result is an empty list for an unregistered
        /// MAC and null only when the "DeviceCapabilities" table is missing or has another type.
        /// </summary>
        protected List<string> GetCapabilities(string key)
        {
            try
            {
                List<string> capabilities = new List<string>();
                this.Application.Lock();
                Dictionary<string, List<string>> dic = (Dictionary<string, List<string>>)this.Application["DeviceCapabilities"];
                this.Application.UnLock();
                if (dic.ContainsKey(key))
                {
                    capabilities = dic[key];
                }
                return capabilities;
            }
            catch (System.Exception e)
            {
                string error = e.Message + System.Environment.NewLine + e.Source + System.Environment.NewLine + e.StackTrace + System.Environment.NewLine + e.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// ASP.NET creates a new page object for each request, so each request gets a fresh
        /// PrintList.
        /// </summary>
        protected global::PrintList printList = new global::PrintList();
    }
}
