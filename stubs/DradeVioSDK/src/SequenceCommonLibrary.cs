// Stand-in for the DRADEVIO OpenAPI SDK's common library (see Wire.cs): reads a device's
// description (OpenAPI port, product name, functions and their versions).
using System;
using System.Linq;
using System.Xml.Linq;
using DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionNS;
using DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionSettingNS;
using DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.ResultStatusNS;

namespace DRADEVIO.OpenAPISDK.SequenceCommonLibrary
{
    public class DeviceDescriptionManager
    {
        /// <summary>ResultStatusInfo "1" when the device answered, "0" when not.</summary>
        public ResultStatus GetDeviceDescription(DeviceDescriptionSetting setting, ref DeviceDescription description)
        {
            ResultStatus status = new ResultStatus { ResultStatusInfo = "0" };
            try
            {
                XElement reply = Wire.Send(setting.IPAddress, Wire.Port, 6000, Wire.Request("GetDeviceDescription"));
                if (Wire.Ok(reply))
                {
                    Wire.Read(reply, description, "");
                    description.External.FunctionInfoList.FunctionInfo = reply.Elements("Function").Select(f =>
                    {
                        FunctionInfo info = new FunctionInfo();
                        Wire.Read(f, info, "");
                        return info;
                    }).ToArray();
                    description.External.FunctionInfoList.ArraySize = description.External.FunctionInfoList.FunctionInfo.Length.ToString();
                    status.ResultStatusInfo = "1";
                }
            }
            catch (Exception)
            {
            }
            return status;
        }
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionSettingNS
{
    public class DeviceDescriptionSetting
    {
        public string IPAddress;
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.ResultStatusNS
{
    public class ResultStatus
    {
        public string ResultStatusInfo;
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceCommonLibrary.IF.DeviceDescriptionNS
{
    public class DeviceDescription
    {
        public Configuration Configuration = new Configuration();
        public External External = new External();
    }

    public class Configuration
    {
        public OpenApiConfiguration OpenApiConfiguration = new OpenApiConfiguration();
        public DeviceConfiguration DeviceConfiguration = new DeviceConfiguration();
    }

    public class OpenApiConfiguration
    {
        public int PortNo;
        public bool Ssl;
    }

    public class DeviceConfiguration
    {
        public string ProductName;
    }

    public class External
    {
        public FunctionInfoList FunctionInfoList = new FunctionInfoList();
    }

    public class FunctionInfoList
    {
        public string ArraySize;
        public FunctionInfo[] FunctionInfo;
    }

    public class FunctionInfo
    {
        public string FunctionName;
        public FunctionVersion FunctionVersion = new FunctionVersion();
    }

    public class FunctionVersion
    {
        public int Major, Minor;
    }
}
