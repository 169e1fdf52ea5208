/*
 * Serves an install page where the user picks a device model, or a group when the model is
 * "unknown", and downloads a generated XML configuration whose button points back at this server.
 * Page_Load runs first on each request: it records the request host name, builds the machine's
 * fully qualified name through WMI, sets which controls are shown or enabled, and logs the local
 * IP addresses. The selection-change handlers then adjust the same controls. Button1_Click uses
 * the host values from Page_Load to call CreateOXPDConfigFile, which writes the XML to the
 * application root and returns its file name, then redirects to GetFile.aspx with that name.
 * Failures in Page_Load are appended to installFailed.txt, while several other methods swallow
 * exceptions or return the message as their result.
 */
namespace RenreRia
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using System.IO;
    using System.Text;
    using System.Management;
    using System.Management.Instrumentation;
    using System.Net;
    using System.Web.SessionState;
    using System.Drawing;
    

    public class Install : System.Web.UI.Page, IRequiresSessionState
    {
        protected Label DeviceLabel;
        protected DropDownList ModelList;
        protected Label GroupLabel;
        protected DropDownList GroupList;
        protected HtmlTable tbl1;
        protected Button Button1;
        protected Label Label1;
        protected TextBox ClusterIP;
        protected HtmlTable tbl2;
        protected HtmlForm form1;

        /// <summary>
        /// Host name the browser used for this request, filled in Page_Load and compared with
        /// "localhost" in Button1_Click to choose which host name goes into the generated URL.
        /// </summary>
        private String hostAddress = "";
        private String serverAddress = "";
        /// <summary>
        /// Machine host name joined to its WMI domain, for example host srv01 in domain corp.local
        /// gives srv01.corp.local; it stays empty if the WMI lookup throws.
        /// </summary>
        private String ServerName = "";

        /// <summary>
        /// Typed view of the request's profile, cast from Context.Profile.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile)this.Context.Profile;
            }
        }

        protected Global ApplicationInstance
        {
            get
            {
                return (Global)this.Context.ApplicationInstance;
            }
        }

        /// <summary>
        /// Runs on every request, including postbacks, and before the change and click handlers, so
        /// hostAddress and ServerName are already set when Button1_Click reads them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                hostAddress = Request.ServerVariables["SERVER_NAME"];
                

                // The WMI path selects the Win32_ComputerSystem instance for this machine by name,
                // and Get loads its properties so "domain" can be read.
                using (ManagementObject mo = new ManagementObject("Win32_ComputerSystem.Name='" + Dns.GetHostName() + "'"))
                {
                    mo.Get();
                    ServerName = Dns.GetHostName() + "." + mo["domain"].ToString();
                }

                // Sets control state from the current model value; the change handlers that run
                // later in the same request can override it, as ModelList_SelectedIndexChanged
                // re-enabling Button1 for a concrete model.
                if (ModelList.SelectedValue.Equals("unknown"))
                {
                    GroupList.Enabled = true;
                    GroupList.Visible = true;
                }
                else if (ModelList.SelectedValue.Equals("select"))
                {
                    Button1.Enabled = false;
                    GroupList.Enabled = false;
                    GroupList.Visible = false;
                    
                }
                else
                {
                    GroupList.Enabled = false;
                    GroupList.Visible = false;
                    Button1.Enabled = false;
                }

                // Because this call sits inside the try, a failure while listing addresses is
                // logged to installFailed.txt like the WMI errors above it.
                CheckNumberOfIPs();
            }
            catch(Exception ex)
            {
                // Both branches end with the message appended as one line; the first opens the
                // existing file in append mode, and the second creates it.
                if (File.Exists(Request.PhysicalApplicationPath + "installFailed.txt"))
                {
                    StreamWriter writer = new StreamWriter(Request.PhysicalApplicationPath + "installFailed.txt",true);
                    writer.WriteLine(ex.Message);
                    writer.Close();
                }
                else
                {
                    StreamWriter writer = File.CreateText(Request.PhysicalApplicationPath + "installFailed.txt");
                    writer.WriteLine(ex.Message);
                    writer.Close();
                    
                }
                
            }
        }

        protected void SaveFile()
        {
        }

        /// <summary>
        /// "select" is the unchosen placeholder in both lists; "unknown" means the device class is
        /// taken from GroupList instead of ModelList. The four branches differ only in that class
        /// and in the host written into the URL.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                if (!ModelList.SelectedValue.Equals("select"))
                {
                    if (ModelList.SelectedValue.Equals("unknown"))
                    {
                        if (!GroupList.SelectedValue.Equals("select"))
                        {
                            // When the page was requested as localhost, ServerName is used
                            // instead, so the generated URL carries the machine's qualified name
                            // rather than localhost.
                            if (!hostAddress.Equals("localhost", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string path = Server.MapPath("install/");
                                string xmlFile = CreateOXPDConfigFile(Request.ServerVariables["SERVER_NAME"],
                                                                      Request.ServerVariables["SERVER_PORT"],
                                                                      GroupList.SelectedValue, path, null);
                                 

                                // Whatever CreateOXPDConfigFile returns, a file name or an
                                // exception message, is put into the query string.
                                // Response.Redirect ends the request with a ThreadAbortException;
                                // the catch below receives it, but the runtime raises it again, so
                                // the redirect still takes place.
                                Response.Redirect("GetFile.aspx?fname=" + xmlFile);
                            }
                            else
                            {
                                string path = Server.MapPath("install/");
                                string xmlFile = CreateOXPDConfigFile(ServerName, Request.ServerVariables["SERVER_PORT"],
                                                                       GroupList.SelectedValue, path, null);
                                

                                Response.Redirect("GetFile.aspx?fname=" + xmlFile);
                            }
                        }
                    }
                    else
                    {
                        if (!hostAddress.Equals("localhost", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string path = Server.MapPath("install/");
                            string xmlFile = CreateOXPDConfigFile(Request.ServerVariables["SERVER_NAME"],
                                                                  Request.ServerVariables["SERVER_PORT"],
                                                                  ModelList.SelectedValue, path, null);
                            

                            Response.Redirect("GetFile.aspx?fname=" + xmlFile);
                        }
                        else
                        {
                            string path = Server.MapPath("install/");
                            string xmlFile = CreateOXPDConfigFile(ServerName, Request.ServerVariables["SERVER_PORT"],
                                                                  ModelList.SelectedValue, path, null);
                            
                            Response.Redirect("GetFile.aspx?fname=" + xmlFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Sends the file as a download. Content-Length comes from FileInfo.Length, so the header
        /// matches the bytes WriteFile sends, and Response.End stops the page from adding more
        /// output after them.
        /// </summary>
        private void PushFile(string fname)
        {
            try
            {
                FileInfo finfo = new FileInfo(fname);
                Response.Clear();
                Response.AddHeader("Content-Disposition", "attachment; filename=" + finfo.Name);
                Response.AddHeader("Content-Length", finfo.Length.ToString());
                Response.AddHeader("Content-Transfer-Encoding", "binary");
                Response.ContentType = "application/octet-stream";

                Response.WriteFile(finfo.FullName);

                Response.End();
            }
            catch (Exception ex)
            {
                

            }
        }

        /// <summary>
        /// For "unknown", the group controls are shown and the group is reset to the "select"
        /// placeholder, so a group has to be chosen again before GroupList_SelectedIndexChanged
        /// enables Button1.
        /// </summary>
        protected void ModelList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ModelList.SelectedValue.Equals("unknown"))
                {
                    GroupList.Enabled = true;
                    GroupList.Visible = true;
                    GroupLabel.Visible = true;
                    GroupList.SelectedValue = "select";
                }
                else if (ModelList.SelectedValue.Equals("select"))
                {
                    Button1.Enabled = false;
                    GroupLabel.Visible = false;
                }
                else
                {
                    Button1.Enabled = true;
                    GroupLabel.Visible = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected void GroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only enables Button1; returning to "select" leaves the button as it was.
                if (!GroupList.SelectedValue.Equals("select"))
                {
                    Button1.Enabled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the XML in memory and then writes it to the application root as a file whose name
        /// wraps deviceClass, so class 3 gives a name ending in (Class3).xml. It returns that name
        /// on success or the exception message on failure.
        /// </summary>
        public string CreateOXPDConfigFile(String hpServerIP, String serverPort, String deviceClass,
                                           String location, String model)
        {
            try
            {
                String path = Request.PhysicalApplicationPath;
                String xmlName="";
                try
                {
                    String d = System.IO.Directory.GetCurrentDirectory();
                    // File.CreateText overwrites an existing file of the same name and writes
                    // UTF-8 without a byte order mark, which matches the encoding stated in the
                    // declaration written below.
                    StreamWriter w = File.CreateText(path + "HPConfig(Class" + deviceClass + ").xml");


                    StringBuilder sbText = new StringBuilder();
                    XmlWriterSettings xws = new XmlWriterSettings();
                    xws.Encoding = new UTF8Encoding(false);

                    XmlWriter text = XmlWriter.Create(sbText, xws);
                    xmlName = "HPConfig(Class" + deviceClass + ").xml";

                    // The declaration is written by hand as a processing instruction, so the text
                    // names UTF-8 even though the writer targets a StringBuilder.
                    text.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                    text.WriteStartElement("configuration");
                    text.WriteAttributeString("xsi", "noNameSpaceSchemaLocation",
                                              "http://www.w3.org/2001/XMLSchema-instance",
                                              "./oxpd_schema_14.xsd");
                    text.WriteAttributeString("version", "1.4");
                    text.WriteElementString("fileVersion", "1.1");
                    text.WriteStartElement("topLevelButton");
                    text.WriteAttributeString("ID", "2702246a-310b-22fc-1a-2a-3a-4a-5a-6a-7a-8a");
                    text.WriteElementString("title", "Print Release");
                    text.WriteElementString("description", "Print Release");
                    text.WriteStartElement("stub");
                    text.WriteElementString("label", "Login");
                    text.WriteStartElement("httpServer");
                    // The url joins scheme, host, a colon, the port and a fixed page path, so host
                    // srv01 and port 8080 give a host part of srv01:8080.
                    text.WriteElementString("url",
                                            "http://" + hpServerIP + ":" + serverPort +
                                            "/HPService/Configuration.aspx");
                    text.WriteEndElement();
                    text.WriteStartElement("metadata");

                    // The two constants carry the %SESSION_LANGUAGE% and %SESSION_ID% tokens
                    // unchanged, under the tags LANG and SESSION.
                    text.WriteStartElement("constant");
                    text.WriteElementString("tag", "LANG");
                    text.WriteElementString("value", "%SESSION_LANGUAGE%");
                    text.WriteEndElement(); //constant

                    text.WriteStartElement("constant");
                    text.WriteElementString("tag", "SESSION");
                    text.WriteElementString("value", "%SESSION_ID%");
                    text.WriteEndElement(); //constant


                    
                    
                    // These four calls close, in order, metadata, stub, topLevelButton and
                    // configuration; httpServer was already closed above.
                    text.WriteEndElement();
                    text.WriteEndElement();
                    text.WriteEndElement();
                    text.WriteEndElement(); //configuration
                    text.WriteEndDocument();
                    text.Flush();
                    text.Close();

                    // WriteLine adds a line break after the finished document.
                    w.WriteLine(sbText.ToString());
                    w.Close();

                    return xmlName;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves the image into a memory stream in the given format and Base64-encodes the bytes,
        /// so every 3 bytes become 4 characters; on failure the exception message is returned as a
        /// plain string instead.
        /// </summary>
        public string ImageToBase64(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Convert Image to byte[]
                    image.Save(ms, format);
                    byte[] imageBytes = ms.ToArray();

                    // Convert byte[] to Base64 String
                    string base64String = Convert.ToBase64String(imageBytes);
                    return base64String;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        public void CheckNumberOfIPs()
        {
            var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            StreamWriter writer = File.CreateText(Request.PhysicalApplicationPath + "IPAddresses.txt");

            foreach (var ipAddress in host.AddressList)
            {
                if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    writer.WriteLine("InterNetwork " + ipAddress.ToString());
                }
                else
                {
                    writer.WriteLine("normal " + ipAddress.ToString());
                }
            }

            writer.Close();
        }
    }
}
