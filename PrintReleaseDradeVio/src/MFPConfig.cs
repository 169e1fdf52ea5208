/*
 * Queries a multifunction device through the SDK for its OpenAPI port, SSL flag and product name,
 * and for the versions it reports for each handled function. QueryMFP reads Address and calls
 * DeviceDescriptionManager. For each function entry whose name matches a handled name, it parses
 * "Major.Minor" into a double, adds it to that function's FuncVer list without repeats and keeps
 * the largest in Highest. MainControlManager is then asked whether Setup's Highest is supported,
 * and if it is not, the listed Setup versions are tried one by one. FuncVer.Major and Minor split
 * Highest back into integers through the static separator szSep, which the constructor sets from
 * the current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using DRADEVIO.OpenAPISDK.SequenceCommonLibrary;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary;

namespace PrintRelease_DradeVio
{
    ///<summary>
    /// This class holds the model, connection settings 
    /// and supported function versions of the device being used.
    ///</summary>
    public class MFPConfig
    {
        /// <summary>
        /// Splits a version stored as a double back into its integer part using the current
        /// culture's text form. Under a comma-separator culture 2.5 prints as "2,5", becomes "2.5"
        /// and returns 2. A whole value such as 3.0 prints as "3" and returns 3.
        /// </summary>
        private static int GetMajor(double val)
        {
            string s = val.ToString();
            // szSep is set only in the constructor, so it must hold the separator before any Major
            // or Minor is read; Contains throws on a null argument.
            if (s.Contains(szSep))
            {
                s = s.Replace(szSep, ".");
            }
            string major;
            if (s.Contains("."))
                major = s.Substring(0, s.IndexOf("."));
            else
                major = s;
            return int.Parse(major);
        }
        /// <summary>
        /// Returns the digits after the separator as an integer, so 2.5 gives 5. A whole value such
        /// as 3.0, printed without a separator, gives 0.
        /// </summary>
        private static int GetMinor(double val)
        {
            string s = val.ToString();
            if (s.Contains(szSep))
            {
                s = s.Replace(szSep, ".");
            }
            string minor;
            if (s.Contains("."))
                minor = s.Substring(s.IndexOf(".") + 1);
            else
                minor = "0";
            return int.Parse(minor);
        }
        /// <summary>
        /// These values remain whenever QueryMFP is not called, its status is not "1", or the SDK
        /// call throws.
        /// </summary>
        public MFPConfig()
        {
            Port = 0;
            SSL = false;
            Model = "Unknown";
            MACAddress = "Unknown";
            Password = "12345678";
            OpenAPIUserName = "";
            OpenAPIPassword = "";
            // FunctionVersion starts with an empty FuncVer per function, each with Highest 0.0, so
            // Major and Minor read 0 for any function the device does not report.
            FunctionVersion = new FV();
            // Because szSep is static, all instances share it. The most recently constructed
            // instance decides which separator GetMajor, GetMinor and the Setup retry loop use.
            szSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        public void QueryMFP()
        {
            // Only Address goes into the request, so Address must be set before this call. The
            // description object dd is filled by the SDK through the ref argument.
            DeviceDescriptionManager ddmgr = new DeviceDescriptionManager();
            DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionSettingNS.DeviceDescriptionSetting dds = new DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionSettingNS.DeviceDescriptionSetting();
            dds.IPAddress = this.Address;
            DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionNS.DeviceDescription dd = new DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionNS.DeviceDescription();

            try
            {
                DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.ResultStatusNS.ResultStatus rs = ddmgr.GetDeviceDescription(dds, ref dd);
                // Port, SSL, Model and the function versions are updated only on this status.
                // Otherwise the constructor values are kept and neither the function loop nor the
                // Setup check runs.
                if (rs.ResultStatusInfo == "1")
                {
                    // get model and port
                    this.Port = dd.Configuration.OpenApiConfiguration.PortNo;
                    this.SSL = dd.Configuration.OpenApiConfiguration.Ssl;
                    this.Model = dd.Configuration.DeviceConfiguration.ProductName;
                    // The function list is read only when External is present and its ArraySize
                    // text parses to a positive count. The Setup check below still runs when
                    // External is null or the count is zero.
                    if (dd.External != null && int.Parse(dd.External.FunctionInfoList.ArraySize) > 0)
                    {
                        foreach (DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionNS.FunctionInfo fi in dd.External.FunctionInfoList.FunctionInfo)
                        {
                            // Names are matched exactly, one branch per FuncVer field. An entry
                            // with any other name is ignored, and several entries with the same
                            // name all add to one list.
                            if (fi.FunctionName == "Scan to Application with JobTicket") // Scan Support
                            {
                                // Each branch has its own try, so an entry whose version fails to
                                // parse is skipped and the loop moves on to the next entry.
                                try
                                {
                                    // The text is parsed with the invariant culture, so "." is the
                                    // separator here whatever the server culture: Major 2 and
                                    // Minor 3 become 2.3.
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    // The first version recorded for a function sets Highest
                                    // directly; later entries only raise it through the loop
                                    // below.
                                    if (FunctionVersion.Scan.List.Count == 0)
                                        FunctionVersion.Scan.Highest = fv;
                                    // A version already in the list is not added again, so two
                                    // entries reporting 2.3 leave one item.
                                    if (!FunctionVersion.Scan.List.Contains(fv))
                                        FunctionVersion.Scan.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.Scan.List)
                                    {
                                        // Compares each stored value with the highest so far, so
                                        // Highest ends as the largest entry whatever the order.
                                        if (v > FunctionVersion.Scan.Highest)
                                            FunctionVersion.Scan.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "PullPrint") // Pull-Print Support
                            {
                                try
                                {
                                    // Same steps as the scan branch: parse, set Highest on the
                                    // first entry, add without repeats, then keep the largest
                                    // value.
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.PullPrint.List.Count == 0)
                                        FunctionVersion.PullPrint.Highest = fv;
                                    if (!FunctionVersion.PullPrint.List.Contains(fv))
                                        FunctionVersion.PullPrint.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.PullPrint.List)
                                    {
                                        if (v > FunctionVersion.PullPrint.Highest)
                                            FunctionVersion.PullPrint.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "Authentication")
                            {
                                try
                                {
                                    // Authentication versions follow the same steps. For example,
                                    // reports of 1.0 then 2.1 leave List holding 1.0 and 2.1 and
                                    // Highest at 2.1.
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.Authentication.List.Count == 0)
                                        FunctionVersion.Authentication.Highest = fv;
                                    if (!FunctionVersion.Authentication.List.Contains(fv))
                                        FunctionVersion.Authentication.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.Authentication.List)
                                    {
                                        if (v > FunctionVersion.Authentication.Highest)
                                            FunctionVersion.Authentication.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "OtherA")
                            {
                                try
                                {
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.OtherA.List.Count == 0)
                                        FunctionVersion.OtherA.Highest = fv;
                                    if (!FunctionVersion.OtherA.List.Contains(fv))
                                        FunctionVersion.OtherA.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.OtherA.List)
                                    {
                                        if (v > FunctionVersion.OtherA.Highest)
                                            FunctionVersion.OtherA.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "Setup")
                            {
                                try
                                {
                                    // The Setup list gathered here is the one the
                                    // supported-version check below walks through if its Highest
                                    // is rejected.
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.Setup.List.Count == 0)
                                        FunctionVersion.Setup.Highest = fv;
                                    if (!FunctionVersion.Setup.List.Contains(fv))
                                        FunctionVersion.Setup.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.Setup.List)
                                    {
                                        if (v > FunctionVersion.Setup.Highest)
                                            FunctionVersion.Setup.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "Scan to Application with Browser")
                            {
                                try
                                {
                                    // Browser-based scan entries fill ScanWithBrowser, separate
                                    // from the Scan field filled by the job-ticket name.
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.ScanWithBrowser.List.Count == 0)
                                        FunctionVersion.ScanWithBrowser.Highest = fv;
                                    if (!FunctionVersion.ScanWithBrowser.List.Contains(fv))
                                        FunctionVersion.ScanWithBrowser.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.ScanWithBrowser.List)
                                    {
                                        if (v > FunctionVersion.ScanWithBrowser.Highest)
                                            FunctionVersion.ScanWithBrowser.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "PullPrint with Browser")
                            {
                                try
                                {
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.PullPrintWithBrowser.List.Count == 0)
                                        FunctionVersion.PullPrintWithBrowser.Highest = fv;
                                    if (!FunctionVersion.PullPrintWithBrowser.List.Contains(fv))
                                        FunctionVersion.PullPrintWithBrowser.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.PullPrintWithBrowser.List)
                                    {
                                        if (v > FunctionVersion.PullPrintWithBrowser.Highest)
                                            FunctionVersion.PullPrintWithBrowser.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "Authentication with Browser")
                            {
                                try
                                {
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.AuthenticationWithBrowser.List.Count == 0)
                                        FunctionVersion.AuthenticationWithBrowser.Highest = fv;
                                    if (!FunctionVersion.AuthenticationWithBrowser.List.Contains(fv))
                                        FunctionVersion.AuthenticationWithBrowser.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.AuthenticationWithBrowser.List)
                                    {
                                        if (v > FunctionVersion.AuthenticationWithBrowser.Highest)
                                            FunctionVersion.AuthenticationWithBrowser.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "Browser Launcher")
                            {
                                try
                                {
                                    // Browser Launcher versions land in BrowserLauncher by the
                                    // same parse, no-repeat and maximum steps.
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.BrowserLauncher.List.Count == 0)
                                        FunctionVersion.BrowserLauncher.Highest = fv;
                                    if (!FunctionVersion.BrowserLauncher.List.Contains(fv))
                                        FunctionVersion.BrowserLauncher.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.BrowserLauncher.List)
                                    {
                                        if (v > FunctionVersion.BrowserLauncher.Highest)
                                            FunctionVersion.BrowserLauncher.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "ScreenSaver")
                            {
                                try
                                {
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.ScreenSaver.List.Count == 0)
                                        FunctionVersion.ScreenSaver.Highest = fv;
                                    if (!FunctionVersion.ScreenSaver.List.Contains(fv))
                                        FunctionVersion.ScreenSaver.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.ScreenSaver.List)
                                    {
                                        if (v > FunctionVersion.ScreenSaver.Highest)
                                            FunctionVersion.ScreenSaver.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (fi.FunctionName == "JobManegement")
                            {
                                try
                                {
                                    // This branch fills the JobManagement field, matched by the
                                    // exact name compared above.
                                    double fv = double.Parse(fi.FunctionVersion.Major.ToString() + "." + fi.FunctionVersion.Minor.ToString(), CultureInfo.InvariantCulture);
                                    if (FunctionVersion.JobManagement.List.Count == 0)
                                        FunctionVersion.JobManagement.Highest = fv;
                                    if (!FunctionVersion.JobManagement.List.Contains(fv))
                                        FunctionVersion.JobManagement.List.Add(fv);
                                    // find highest
                                    foreach (double v in FunctionVersion.JobManagement.List)
                                    {
                                        if (v > FunctionVersion.JobManagement.Highest)
                                            FunctionVersion.JobManagement.Highest = v;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // check the setup version against the device through the SDK
                    {
                        // The check uses a MainControlManager for the same Address and runs after
                        // all function entries are processed. By then Setup.Highest holds the
                        // largest reported Setup version, or 0.0 when none was reported.
                        MainControlManager mm = new MainControlManager(this.Address);
                        DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.FunctionVersionNS.FunctionVersion ffversion = new DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.FunctionVersionNS.FunctionVersion();
                        // Major and Minor come from splitting Highest through GetMajor and
                        // GetMinor, so a Highest of 2.5 is sent as Major "2" and Minor "5".
                        ffversion.Major = FunctionVersion.Setup.Major.ToString();
                        ffversion.Minor = FunctionVersion.Setup.Minor.ToString();
                        ffversion.Special = "";
                        ffversion.ApplicationType = "6"; // Non-AU oriented Sequential
                        //first test
                        if (!mm.IsSupportedFunctionVersion(ffversion))
                        {
                            // Each accepted version overwrites Highest, so Highest ends as the
                            // last accepted version in list order, which is the order the device
                            // reported them. When none is accepted, Highest keeps the rejected
                            // value.
                            foreach (double v in FunctionVersion.Setup.List)
                            {
                                // The "0.0" format prints one digit after the separator in the
                                // current culture, which is why the split uses szSep rather than
                                // ".". 2.5 gives "2.5", or "2,5" under a comma culture, split into
                                // "2" and "5".
                                string str = String.Format("{0:0.0}", v);
                                ffversion.Major = str.Substring(0, str.IndexOf(szSep));
                                ffversion.Minor = str.Substring(str.IndexOf(szSep) + 1);
                                if (mm.IsSupportedFunctionVersion(ffversion))
                                    FunctionVersion.Setup.Highest = v;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// holds the function version of each mfp function
        /// </summary>
        public class FV
        {
            ///<summary>
            ///Represents the versions reported for one function
            ///</summary>
            public class FuncVer
            {
                /// <summary>
                /// Largest version recorded for the function, or the value the Setup retry loop
                /// last accepted; 0.0 until a version is recorded.
                /// </summary>
                public double Highest;
                /// <summary>
                /// Versions are kept in the order first reported, without repeats.
                /// </summary>
                public List<double> List; // list of supported ver
                /// <summary>
                /// Computed on each read from Highest, so it follows later changes to Highest, such
                /// as those made by the Setup retry loop.
                /// </summary>
                public int Major     // major ver
                {
                    get
                    {
                        return GetMajor(Highest);
                    }
                }
                public int Minor
                {
                    get
                    {
                        return GetMinor(Highest);
                    }
                }
                public FuncVer()
                {
                    Highest = 0.0;
                    List = new List<double>();
                }
            }
            // https://www.km-developerworld.com/contentSub04.action?contentId=2 >>section function version table for the used api
            public FuncVer Setup = new FuncVer(); // X.0 < most important function
            /// <summary>
            /// Each field below receives versions from one matching name in QueryMFP's function
            /// loop.
            /// </summary>
            public FuncVer PullPrint = new FuncVer();
            public FuncVer Scan = new FuncVer();
            public FuncVer Authentication = new FuncVer();
            public FuncVer OtherA = new FuncVer(); // Build In ( GetPrintJobList ..) OFFICE ONLY
            public FuncVer ScreenSaver = new FuncVer();
            public FuncVer BrowserLauncher = new FuncVer();
            public FuncVer AuthenticationWithBrowser = new FuncVer();
            public FuncVer ScanWithBrowser = new FuncVer();
            public FuncVer PullPrintWithBrowser = new FuncVer();
            public FuncVer JobManagement = new FuncVer();
        }

        /// <summary>
        /// Read by QueryMFP for both the description request and the MainControlManager; QueryMFP
        /// does not change it.
        /// </summary>
        public string Address;
        public string Password;
        public string OpenAPIUserName;
        public string OpenAPIPassword;
        /// <summary>
        /// Set from the device's product name when the query succeeds, otherwise left at the
        /// constructor's default.
        /// </summary>
        public string Model;
        public string MACAddress;
        public int AppNumber;
        /// <summary>
        /// Assigned only by the constructor. QueryMFP adds to the FuncVer objects inside it, so
        /// calling QueryMFP twice on one instance keeps the versions from the first call.
        /// </summary>
        public FV FunctionVersion;
        private static string szSep;
        /// <summary>
        /// SSL and Port come from the device's OpenAPI configuration after a successful query;
        /// before that they are false and 0.
        /// </summary>
        public bool SSL;
        public int Port;
    }
}
