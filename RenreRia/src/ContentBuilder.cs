using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using System.Xml;

namespace RenreRia
{
    /// <summary>
    /// Builds what the app sends: the MOMEAI requests for the back end (PrintReleaseFunction) and
    /// the panel screens, plain HTML pages whose forms post the fields the app's pages read. The
    /// pages sit side by side under /HPService, so a form names its page alone and the server
    /// name the screens are given is not needed.
    /// </summary>
    public class ContentBuilder
    {
        // Jobs on one panel screen; the rest are reached with "Next page".
        private const int ScreenRows = 5;

        // What this app implements, as category:name, told to the back end after a Discover.
        private static readonly string[] Implements = { "General:PrintJobRelease", "Authentication:CardReader",
            "Authentication:PIN", "Authentication:UserNamePassword", "Authentication:CardTrainingUserNamePassword",
            "Authentication:CardTrainingTIC", "SecurePrint:AutoSelectJobsOnLogin" };

        #region Requests to the back end

        public static string CreateLogout(string deviceID, string userID)
        {
            return Request("Logout", deviceID, xw => User(xw, userID));
        }

        public static string CreateAttemptLoginWith(string userID, string deviceID)
        {
            return Request("AttemptLoginWith", deviceID, xw => User(xw, userID));
        }

        /// <summary>
        /// from and to are paired by index into STRINGRANGE elements.
        /// </summary>
        public static string CreateGetLanguageStrings(string deviceID, string language, List<int> from, List<int> to)
        {
            return Request("GetLanguageStrings", deviceID, xw =>
            {
                xw.WriteElementString("LANGUAGE", language);
                for (int i = 0; i < from.Count; i++)
                {
                    xw.WriteStartElement("STRINGRANGE");
                    xw.WriteAttributeString("from", from[i].ToString());
                    xw.WriteAttributeString("to", to[i].ToString());
                    xw.WriteEndElement();
                }
            });
        }

        public static string CreateIdentifyUserPass(string userName, string password, string deviceID)
        {
            return Request("IdentifyUser", deviceID, xw => Identification(xw, "UserNamePassword", userName, password, null));
        }

        public static string CreateIdentifyUserPin(string pin, string deviceID)
        {
            return Request("IdentifyUser", deviceID, xw => Identification(xw, "PIN", null, null, pin));
        }

        /// <summary>
        /// Links the card last swiped at the device to the user these credentials identify.
        /// </summary>
        public static string CreateAutoLearnCardUserPass(string userName, string password, string deviceID)
        {
            return Request("AutoLearnCardWithCredentials", deviceID, xw => Identification(xw, "UserNamePassword", userName, password, null));
        }

        public static string CreateAutoLearnCardTIC(string pin, string deviceID)
        {
            return Request("AutoLearnCardWithCredentials", deviceID, xw => Identification(xw, "PIN", null, null, pin));
        }

        /// <summary>
        /// Page beginPage (from 0) of the user's held jobs, pageSize jobs a page.
        /// </summary>
        public static string CreateGetJobList(string userID, string deviceID, int beginPage, int pageSize)
        {
            return Request("GetJobList", deviceID, xw =>
            {
                User(xw, userID);
                xw.WriteStartElement("BEGINPAGE");
                xw.WriteAttributeString("pageSize", pageSize.ToString());
                xw.WriteString(beginPage.ToString());
                xw.WriteEndElement();
                xw.WriteElementString("MAXELEMENTS", pageSize.ToString());
            });
        }

        /// <summary>
        /// The user's selected jobs in jobs, with the panel's action in the back end's words:
        /// PRINTKEEP is PrintAndKeep, PRINTDELETE is PrintAndDelete, DELETE is Delete.
        /// </summary>
        public static string CreateReleaseJobList(string userID, string deviceID, string action, DataTable jobs)
        {
            string release = action == "PRINTKEEP" ? "PrintAndKeep" : action == "PRINTDELETE" ? "PrintAndDelete" : action == "DELETE" ? "Delete" : action;
            DataRow[] selected = jobs.Select("userid = '" + userID.Replace("'", "''") + "' AND jobselected = true", "jobkeyno asc");
            return Request("ReleaseJobList", deviceID, xw =>
            {
                xw.WriteStartElement("PRINTJOBS");
                xw.WriteAttributeString("userName", userID);
                xw.WriteAttributeString("numElements", selected.Length.ToString());
                foreach (DataRow job in selected)
                {
                    xw.WriteStartElement("PRINTJOB");
                    xw.WriteAttributeString("id", job["jobid"].ToString());
                    xw.WriteAttributeString("action", release);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            });
        }

        /// <summary>
        /// The DeviceCapabilities answer to a Discover: where the app receives pushes, the
        /// device's MAC as the back end stores it ("00007F00000B") and what the app implements.
        /// deviceParam gets the same URL, IP address and MAC for Receiver to keep.
        /// </summary>
        public static string CreateDeviceCapResponseXML(string callbackUrl, string ipAddress, ref Dictionary<string, string> deviceParam)
        {
            string mac = (InfoCollecter.GetDeviceMac(ipAddress) ?? "").Replace(" ", "");
            deviceParam["URL"] = callbackUrl;
            deviceParam["IPADDRESS"] = ipAddress;
            deviceParam["MACADDRESS"] = mac;
            return Request("DeviceCapabilities", null, xw =>
            {
                xw.WriteStartElement("DEVICE");
                xw.WriteElementString("URL", callbackUrl);
                xw.WriteElementString("MANUFACTURER", "RenreRia");
                xw.WriteElementString("MACADDRESS", mac);
                xw.WriteStartElement("CAPABILITIES");
                foreach (string implement in Implements)
                {
                    xw.WriteStartElement("IMPLEMENTS");
                    xw.WriteAttributeString("category", implement.Split(':')[0]);
                    xw.WriteString(implement.Split(':')[1]);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.WriteEndElement();
            });
        }

        /// <summary>
        /// Acknowledges an activation or revocation.
        /// </summary>
        public static string LicenseStatus(string deviceID)
        {
            return Request("LicenseStatus", deviceID, xw => { });
        }

        // A MOMEAI request with body's elements, or "" when it cannot be written.
        private static string Request(string message, string deviceID, Action<XmlWriter> body)
        {
            try
            {
                StringBuilder sXMLBuilder = new StringBuilder();
                XmlWriterSettings xwSettings = new XmlWriterSettings();
                xwSettings.Encoding = Encoding.UTF8;
                XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
                xw.WriteStartDocument();
                xw.WriteStartElement("MOMEAI");
                xw.WriteAttributeString("message", message);
                xw.WriteAttributeString("deviceid", deviceID);
                xw.WriteAttributeString("type", "Request");
                xw.WriteAttributeString("encryption", "plain");
                body(xw);
                xw.WriteEndElement();
                xw.WriteEndDocument();
                xw.Flush();
                xw.Close();
                return sXMLBuilder.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static void User(XmlWriter xw, string userID)
        {
            xw.WriteStartElement("USER");
            xw.WriteAttributeString("id", userID);
            xw.WriteEndElement();
        }

        // A PIN goes in DATA, a user name and password in USERNAME and PASSWORD.
        private static void Identification(XmlWriter xw, string type, string userName, string password, string data)
        {
            xw.WriteStartElement("IDENTIFICATION");
            xw.WriteAttributeString("type", type);
            if (data != null)
            {
                xw.WriteElementString("DATA", data);
            }
            else
            {
                xw.WriteElementString("USERNAME", userName);
                xw.WriteElementString("PASSWORD", password);
            }
            xw.WriteEndElement();
        }

        #endregion

        #region Panel screens

        /// <summary>
        /// A message and a form posting hidden on to page. Code "01" goes on at once (progress),
        /// "02" after three seconds (a notice), "03" waits for OK (an error to read).
        /// </summary>
        public static string CreateProgressDialog(string serverName, string page, string text, string code, Dictionary<string, string> hidden)
        {
            string html = "<p>" + Encode(text) + "</p>" + Form(page, hidden) + "<input type=\"submit\" value=\"OK\"></form>";
            if (code != "03")
            {
                html += "<script>setTimeout(function(){document.forms[0].submit();}," + (code == "01" ? 0 : 3000) + ");</script>";
            }
            return Page(html);
        }

        public static string QuitApp()
        {
            return Page("<p>Goodbye.</p><script>window.close();</script>");
        }

        public static string CreateUserPassLogin(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, UserPass(deviceID, "USERPASS"));
        }

        public static string CreatePINLogin(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, Pin(deviceID, "PINONLY"));
        }

        public static string CreateUserPassPINLogin(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, UserPass(deviceID, "USERPASS") + Pin(deviceID, "PINONLY"));
        }

        public static string CreatePINLoginWithCard(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, Pin(deviceID, "PINONLY") + Card(deviceID));
        }

        public static string CreateUserPassLoginWithCard(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, UserPass(deviceID, "USERPASS") + Card(deviceID));
        }

        public static string CreateCardLogin(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, Card(deviceID));
        }

        /// <summary>
        /// For a card nobody owns yet: logging in links it to the user.
        /// </summary>
        public static string CreateUserPassLoginLearnCard(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, "<p>This card is not known. Log in to link it to you.</p>" + UserPass(deviceID, "USERLEARN"));
        }

        public static string CreatePINLoginLearnCard(string serverName, string deviceID, Dictionary<string, string> lang)
        {
            return Login(deviceID, "<p>This card is not known. Enter your PIN to link it to you.</p>" + Pin(deviceID, "PINLEARN"));
        }

        /// <summary>
        /// The first screen of the user's jobs.
        /// </summary>
        public static string CreatePrintJobListRefer(string deviceID, string userID, string displayName, bool autoSelect, Dictionary<string, string> lang, DataTable jobs)
        {
            return JobList(1, deviceID, userID, displayName, autoSelect, lang, jobs);
        }

        /// <summary>
        /// The screen after page pageNo of pages, the first again after the last.
        /// </summary>
        public static string CreatePrintJobNextForm(int pageNo, int pages, string deviceID, string userID, string displayName, bool newPage, Dictionary<string, string> lang, DataTable jobs)
        {
            return JobList(pageNo < pages ? pageNo + 1 : 1, deviceID, userID, displayName, newPage, lang, jobs);
        }

        /// <summary>
        /// Lists the user's selected jobs; confirming posts action to Result.aspx, cancelling goes
        /// back to the cached list.
        /// </summary>
        public static string CreateDeleteConfirmationScreen(string deviceID, string userID, string action, Dictionary<string, string> lang, DataTable jobs)
        {
            StringBuilder html = new StringBuilder("<p>Delete these jobs?</p><ul>");
            foreach (DataRow job in jobs.Select("userid = '" + userID.Replace("'", "''") + "' AND jobselected = true", "jobkeyno asc"))
            {
                html.Append("<li>").Append(Encode(job["jobname"].ToString())).Append("</li>");
            }
            html.Append("</ul>").Append(Form("Result.aspx", Fields("DEVICEID", deviceID, "ACTIONTYPE", action)));
            html.Append("<input type=\"submit\" value=\"Delete\"></form>");
            html.Append(Form("PrintQueue.aspx", Fields("DEVICEID", deviceID, "POSTRESULT", "TRUE")));
            html.Append("<input type=\"submit\" value=\"Cancel\"></form>");
            return Page(html.ToString());
        }

        // Screen page (from 1) of the user's jobs, ScreenRows a screen, ticked as selected. Each
        // button posts ACTIONTYPE to its page with PRINTJOBS (the ticked jobs and those selected on
        // other screens, ';'-separated; left out when none), SELECTALL (FALSE once a job is
        // unticked), PAGENO, PAGES and DEVICEID.
        private static string JobList(int page, string deviceID, string userID, string displayName, bool selectAll, Dictionary<string, string> lang, DataTable jobs)
        {
            DataRow[] rows = jobs.Select("userid = '" + userID.Replace("'", "''") + "'", "jobkeyno asc");
            int pages = Math.Max(1, (rows.Length + ScreenRows - 1) / ScreenRows);
            page = Math.Min(page, pages);
            List<string> others = new List<string>();
            StringBuilder html = new StringBuilder("<p>" + Encode(displayName) + "</p><p>" + Encode(Text(lang, "45056")) + "</p>");
            html.Append(Form("Result.aspx", Fields("DEVICEID", deviceID, "ACTIONTYPE", "", "PRINTJOBS", "",
                "SELECTALL", selectAll ? "TRUE" : "FALSE", "PAGENO", page.ToString(), "PAGES", pages.ToString())));
            html.Append("<table>");
            for (int i = 0; i < rows.Length; i++)
            {
                string id = rows[i]["jobid"].ToString();
                bool selected = rows[i]["jobselected"].Equals(true);
                if (i / ScreenRows + 1 != page)
                {
                    if (selected)
                    {
                        others.Add(id);
                    }
                    continue;
                }
                html.Append("<tr><td><input type=\"checkbox\" value=\"").Append(Encode(id)).Append(selected ? "\" checked>" : "\">");
                html.Append("</td><td>").Append(Encode(rows[i]["jobname"].ToString())).Append("</td><td>").Append(rows[i]["jobpages"]).Append("</td></tr>");
            }
            html.Append("</table>");
            html.Append(Button("Print", "Result.aspx", "PRINTDELETE")).Append(Button("Print and keep", "Result.aspx", "PRINTKEEP"));
            html.Append(Button("Delete", "Confirmation.aspx", "DELETE")).Append(Button("Select all", "PrintQueueNext.aspx", "SELECTALL"));
            html.Append(Button("Deselect all", "PrintQueueNext.aspx", "DESELECTALL"));
            if (pages > 1)
            {
                html.Append(Button("Next page", "PrintQueueNext.aspx", "NEXT"));
            }
            html.Append(Button("Log out", "Confirmation.aspx", "LOGOUT")).Append("</form>");
            html.Append("<script>var others = '").Append(HttpUtility.JavaScriptStringEncode(string.Join(";", others))).Append("';");
            html.Append("function go(page, action) { var f = document.forms[0], ids = others ? others.split(';') : [];");
            html.Append(" for (var i = 0; i < f.elements.length; i++) { var e = f.elements[i]; if (e.type == 'checkbox') { if (e.checked) ids.push(e.value); else f.SELECTALL.value = 'FALSE'; } }");
            html.Append(" f.PRINTJOBS.value = ids.join(';'); f.PRINTJOBS.disabled = ids.length == 0; f.ACTIONTYPE.value = action; f.action = page; f.submit(); }</script>");
            return Page(html.ToString());
        }

        private static string Button(string label, string page, string action)
        {
            return "<input type=\"button\" value=\"" + label + "\" onclick=\"go('" + page + "','" + action + "')\">";
        }

        private static string Login(string deviceID, string forms)
        {
            return Page(forms + Form("Quit.aspx", Fields("DEVICEID", deviceID)) + "<input type=\"submit\" value=\"Cancel\"></form>");
        }

        private static string UserPass(string deviceID, string loginType)
        {
            return Form("Login.aspx", Fields("DEVICEID", deviceID, "LOGINTYPE", loginType))
                + "<p>User name <input type=\"text\" name=\"USERNAME\"></p><p>Password <input type=\"password\" name=\"PASSWORD\"></p>"
                + "<input type=\"submit\" value=\"Log in\"></form>";
        }

        private static string Pin(string deviceID, string loginType)
        {
            return Form("Login.aspx", Fields("DEVICEID", deviceID, "LOGINTYPE", loginType))
                + "<p>PIN <input type=\"password\" name=\"PIN\"></p><input type=\"submit\" value=\"Log in\"></form>";
        }

        // After a swipe the back end has told Receiver who the card belongs to.
        private static string Card(string deviceID)
        {
            return Form("Login.aspx", Fields("DEVICEID", deviceID, "CARDONLY", "TRUE"))
                + "<p>Swipe your card, then press Continue.</p><input type=\"submit\" value=\"Continue\"></form>";
        }

        // An open form posting to page (beside this one under /HPService) with the hidden fields.
        private static string Form(string page, Dictionary<string, string> hidden)
        {
            StringBuilder html = new StringBuilder("<form method=\"post\" action=\"" + page + "\">");
            foreach (KeyValuePair<string, string> field in hidden)
            {
                html.Append("<input type=\"hidden\" name=\"").Append(field.Key).Append("\" value=\"").Append(Encode(field.Value)).Append("\">");
            }
            return html.ToString();
        }

        private static Dictionary<string, string> Fields(params string[] namesAndValues)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                fields[namesAndValues[i]] = namesAndValues[i + 1];
            }
            return fields;
        }

        private static string Text(Dictionary<string, string> lang, string code)
        {
            string text;
            return lang != null && lang.TryGetValue(code, out text) ? text : "";
        }

        private static string Encode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        private static string Page(string body)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Print Release</title></head><body>" + body + "</body></html>";
        }

        #endregion
    }
}
