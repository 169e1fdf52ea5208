// Stand-in for the DRADEVIO OpenAPI SDK's setup library (see Wire.cs): the setup facade the DradeVio app's
// pages use to read a device's information and to register, read and delete its applications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationInfoNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationSettingNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.FunctionVersionNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ConnectionErrorNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceContentsNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceInfoNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceSettingNS;

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary
{
    public enum ConnectionResult
    {
        Success = 0,
        OK = 0,
        ResultOK = 0,
        Failed = 1
    }

    /// <summary>The setup protocol versions the simulated devices report.</summary>
    public enum SetupFunctionVersionType
    {
        v1_0,
        v1_1,
        v1_2
    }

    /// <summary>The stand-in keeps no log; the level is accepted and kept.</summary>
    public enum LogLevel
    {
        Off,
        Detail
    }

    public class MainControlManager
    {
        private readonly string address;

        public MainControlManager(string address)
        {
            this.address = address;
        }

        /// <summary>Asks the device whether it speaks this version of the function.</summary>
        public bool IsSupportedFunctionVersion(FunctionVersion version)
        {
            try
            {
                XElement request = Wire.Request("IsSupportedFunctionVersion");
                Wire.Write(request, version, "");
                return Wire.Ok(Wire.Send(address, Wire.Port, 6000, request));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One device's setup session: every call is one request to the device with the administrator's
    /// credentials; a failed call leaves its reason in LastConnectionError.
    /// </summary>
    public class MainControlManagerFacade
    {
        private readonly string address;
        private int port = Wire.Port, timeout = 20000, contentsTimeout = 60000;
        private string adminUser = "", adminPassword = "";
        private LogLevel logLevel;
        private string logDirectory;

        public MainControlManagerFacade(string address)
        {
            this.address = address;
        }

        public DeviceInfo DeviceInfo { get; private set; }

        public ConnectionError LastConnectionError { get; private set; }

        public void InitCommonLibrarySetting(LogLevel level, string directory)
        {
            logLevel = level;
            logDirectory = directory;
        }

        /// <summary>
        /// Port 0 is the device's default OpenAPI port. The device program's OpenAPI is plain, so ssl
        /// and the OpenAPI user are not used.
        /// </summary>
        public void InitDeviceCommunicationSetting(SetupFunctionVersionType version, int port, int timeout, bool ssl,
            string openApiUser, string openApiPassword, string adminUser, string adminPassword)
        {
            this.port = port > 0 ? port : Wire.Port;
            this.timeout = timeout;
            this.adminUser = adminUser ?? "";
            this.adminPassword = adminPassword ?? "";
        }

        public void InitDeviceContentsSetting(bool ssl, int timeout)
        {
            contentsTimeout = timeout;
        }

        public ConnectionResult GetDeviceInfo()
        {
            XElement reply;
            ConnectionResult result = Call(Wire.Request("GetDeviceInfo"), timeout, out reply);
            if (result == ConnectionResult.Success)
            {
                DeviceInfo info = new DeviceInfo();
                Wire.Read(reply, info, "");
                DeviceInfo = info;
            }
            return result;
        }

        public ConnectionResult Login()
        {
            XElement reply;
            return Call(Wire.Request("Login"), timeout, out reply);
        }

        public ConnectionResult Logout()
        {
            XElement reply;
            return Call(Wire.Request("Logout"), timeout, out reply);
        }

        public ConnectionResult GetApplicationList(out ApplicationInfoCollection list)
        {
            XElement reply;
            list = new ApplicationInfoCollection();
            ConnectionResult result = Call(Wire.Request("GetApplicationList"), timeout, out reply);
            if (result == ConnectionResult.Success)
            {
                foreach (XElement app in reply.Elements("Application"))
                {
                    ApplicationInfo info = new ApplicationInfo();
                    Wire.Read(app, info, "");
                    list.Add(info);
                }
            }
            return result;
        }

        public ConnectionResult SetApplication(BrowserLauncherApplicationSetting setting, out int no)
        {
            return SetApplication("BrowserLauncher", setting, out no);
        }

        public ConnectionResult SetApplication(AuthBrowserApplicationSetting setting, out int no)
        {
            return SetApplication("AuthBrowser", setting, out no);
        }

        private ConnectionResult SetApplication(string kind, object setting, out int no)
        {
            XElement request = Wire.Request("SetApplication"), reply;
            request.SetAttributeValue("Kind", kind);
            Wire.Write(request, setting, "");
            ConnectionResult result = Call(request, timeout, out reply);
            no = result == ConnectionResult.Success ? (int)reply.Attribute("No") : 0;
            return result;
        }

        public ConnectionResult GetBrowserLauncherApplication(int no, string id, out BrowserLauncherApplicationSetting setting)
        {
            setting = new BrowserLauncherApplicationSetting();
            return GetApplication("BrowserLauncher", no, id, setting);
        }

        public ConnectionResult GetAuthBrowserApplication(int no, string id, out AuthBrowserApplicationSetting setting)
        {
            setting = new AuthBrowserApplicationSetting();
            return GetApplication("AuthBrowser", no, id, setting);
        }

        private ConnectionResult GetApplication(string kind, int no, string id, object setting)
        {
            XElement request = Wire.Request("GetApplication"), reply;
            request.Add(new XAttribute("Kind", kind), new XAttribute("No", no), new XAttribute("ID", id));
            ConnectionResult result = Call(request, timeout, out reply);
            if (result == ConnectionResult.Success)
            {
                Wire.Read(reply, setting, "");
            }
            return result;
        }

        public ConnectionResult SetApplicationLogoIcon(int no, string id, string path)
        {
            XElement reply;
            try
            {
                XElement request = Wire.Request("SetApplicationLogoIcon");
                request.Add(new XAttribute("No", no), new XAttribute("ID", id), new XAttribute("data", Convert.ToBase64String(File.ReadAllBytes(path))));
                return Call(request, timeout, out reply);
            }
            catch (IOException e)
            {
                LastConnectionError = new ConnectionError(e.Message);
                return ConnectionResult.Failed;
            }
        }

        public ConnectionResult DeleteApplication(int no)
        {
            XElement reply;
            XElement request = Wire.Request("DeleteApplication");
            request.SetAttributeValue("No", no);
            return Call(request, timeout, out reply);
        }

        public ConnectionResult SetPrintWithoutAuthSetting(PrintWithoutAuthSetting setting)
        {
            XElement reply;
            XElement request = Wire.Request("SetPrintWithoutAuthSetting");
            Wire.Write(request, setting, "");
            return Call(request, timeout, out reply);
        }

        public ConnectionResult SetExternalAppsButtonName(string name)
        {
            XElement reply;
            XElement request = Wire.Request("SetExternalAppsButtonName");
            request.SetAttributeValue("Name", name);
            return Call(request, timeout, out reply);
        }

        /// <summary>Puts a file into the application's content folder on the device.</summary>
        public HttpResultInfo UploadContent(string id, string folderId, string name, Stream content)
        {
            MemoryStream data = new MemoryStream();
            content.CopyTo(data);
            XElement request = Wire.Request("UploadContent"), reply;
            request.Add(new XAttribute("ID", id), new XAttribute("FolderID", folderId), new XAttribute("Name", name),
                new XAttribute("data", Convert.ToBase64String(data.ToArray())));
            HttpResultInfo info = new HttpResultInfo();
            info.TotalStatus = Call(request, contentsTimeout, out reply) == ConnectionResult.Success;
            if (!info.TotalStatus)
            {
                info.ErrorInfomation.ErrorMessage = LastConnectionError.ErrorInfoList.StatusErrorInfo[0].Result.ErrorInfo.Description;
                info.ErrorInfomation.ErrorResource = name;
            }
            return info;
        }

        public HttpResultInfo UploadContent(string id, string folderId, string path)
        {
            if (!File.Exists(path))
            {
                HttpResultInfo missing = new HttpResultInfo();
                missing.ErrorInfomation.ErrorMessage = "File not found";
                missing.ErrorInfomation.ErrorResource = path;
                return missing;
            }
            using (FileStream file = File.OpenRead(path))
            {
                return UploadContent(id, folderId, Path.GetFileName(path), file);
            }
        }

        private ConnectionResult Call(XElement request, int timeout, out XElement reply)
        {
            reply = null;
            request.Add(new XAttribute("user", adminUser), new XAttribute("password", adminPassword));
            try
            {
                reply = Wire.Send(address, port, timeout, request);
                if (Wire.Ok(reply))
                {
                    return ConnectionResult.Success;
                }
                LastConnectionError = new ConnectionError((string)reply.Attribute("error"));
            }
            catch (Exception e)
            {
                LastConnectionError = new ConnectionError(e.Message);
            }
            return ConnectionResult.Failed;
        }
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ConnectionErrorNS
{
    public class ConnectionError
    {
        public ErrorInfoList ErrorInfoList = new ErrorInfoList();

        public ConnectionError(string description)
        {
            ErrorInfoList.StatusErrorInfo = new[] { new StatusErrorInfo() };
            ErrorInfoList.StatusErrorInfo[0].Result.ErrorInfo.Description = description;
        }
    }

    public class ErrorInfoList
    {
        public StatusErrorInfo[] StatusErrorInfo;
    }

    public class StatusErrorInfo
    {
        public StatusResult Result = new StatusResult();
    }

    public class StatusResult
    {
        public ErrorInfo ErrorInfo = new ErrorInfo();
    }

    public class ErrorInfo
    {
        public string Description;
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceInfoNS
{
    /// <summary>The parts of the device information the DradeVio app reads.</summary>
    public class DeviceInfo
    {
        public NetworkInformation NetworkInformation = new NetworkInformation();
        public DeviceInformation DeviceInformation = new DeviceInformation();
        public PanelInformation PanelInformation = new PanelInformation();
        public AuthenticationInformation AuthenticationInformation = new AuthenticationInformation();
    }

    public class NetworkInformation
    {
        public string MacAddress;
    }

    public class DeviceInformation
    {
        public string ProductName, SerialNo;
    }

    public class PanelInformation
    {
        public PanelLanguageSetting PanelLanguageSetting = new PanelLanguageSetting();
    }

    public class PanelLanguageSetting
    {
        public string CurrentLanguage;
    }

    /// <summary>AuthSetting "4": the device asks the authentication application to log users in.</summary>
    public class AuthenticationInformation
    {
        public string AuthSetting;
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationInfoNS
{
    public class ApplicationInfoCollection : List<ApplicationInfo>
    {
    }

    public class ApplicationInfo
    {
        public int No;
        public string Name;
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.FunctionVersionNS
{
    public enum ApplicationType
    {
        BrowserLauncher,
        AuthBrowser
    }

    public class FunctionVersion
    {
        public string ApplicationType, Major, Minor, Special;

        public FunctionVersion()
        {
        }

        public FunctionVersion(ApplicationType type, string major, string minor)
        {
            ApplicationType = type.ToString();
            Major = major;
            Minor = minor;
        }
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationSettingNS
{
    public enum CookieType
    {
        Secure
    }

    /// <summary>An application the device opens in its browser from the applications menu.</summary>
    public class BrowserLauncherApplicationSetting
    {
        public bool AutoNumbering;
        public FunctionVersion FunctionVersion;
        public string ID, Name, Node;
        public Uri Url;
        public bool ShowToolBar, ShowStatusBar;
    }

    /// <summary>
    /// The authentication application: the device shows its local contents at login and tells the
    /// server (an AuthBrowserServer) about startup and counters.
    /// </summary>
    public class AuthBrowserApplicationSetting
    {
        public bool AutoNumbering;
        public int No;
        public FunctionVersion FunctionVersion;
        public string ID, Name, Node;
        public BrowserSetting Browser = new BrowserSetting();
        public ServerSetting PrimaryServer = new ServerSetting(), SecondaryServer = new ServerSetting();
        public FunctionSetting Function = new FunctionSetting();
    }

    public class BrowserSetting
    {
        public bool EnableStatusBar;
        public int Timeout;
        public CookieType Cookie;
        public string PrimaryLocalContents, SecondaryLocalContents, FolderID;
    }

    public class ServerSetting
    {
        public string Address;
        public int Port, Timeout;
    }

    public class FunctionSetting
    {
        public bool UseAuthentication, UseDefaultApplication, UseCounterNotify;
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceSettingNS
{
    public class PrintWithoutAuthSetting
    {
        public bool Enable;

        public PrintWithoutAuthSetting(bool enable)
        {
            Enable = enable;
        }
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceContentsNS
{
    public class HttpResultInfo
    {
        public bool TotalStatus;
        public ErrorInfomation ErrorInfomation = new ErrorInfomation();
    }

    public class ErrorInfomation
    {
        public string ErrorMessage, ErrorResource;
    }
}
