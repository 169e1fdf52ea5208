namespace Obrefen.EIPSDK.DeviceInfoSchema {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public enum colorSpaceType {
        
        monochrome,
        
        color,
    }
}


namespace Obrefen.EIPSDK.DeviceInfoSchema {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1", IsNullable=false)]
    public partial class DeviceInformation {
        
        public DeviceInformationDevice device;
        
        public DeviceInformationDisplay display;
        
        public DeviceInformationVersion version;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
    }
}

namespace Obrefen.EIPSDK.DeviceInfoSchema {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationDevice {
        
        public string name;
        
        public string mac;
        
        public string serial;
        
        public string model;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
}

namespace Obrefen.EIPSDK.DeviceInfoSchema {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DeviceInformationVersionSessionWS))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DeviceInformationVersionRegistrationWS))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DeviceInformationVersionScanWS))]
    public partial class InterfaceVersionType {
        
        public int majorVersion;
        
        public int minorVersion;
        
        public int revision;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationVersionScanWS : InterfaceVersionType {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationVersionSessionWS : InterfaceVersionType {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationVersionRegistrationWS : InterfaceVersionType {
    }
}

namespace Obrefen.EIPSDK.DeviceInfoSchema {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationVersion {
        
        public string systemSoftware;
        
        public string uiSoftware;
        
        public string netControllerSoftware;
        
        public DeviceInformationVersionRegistrationWS registrationWS;
        
        public DeviceInformationVersionSessionWS sessionWS;
        
        public DeviceInformationVersionScanWS scanWS;
        
        [System.Xml.Serialization.XmlElementAttribute("sessionSchema")]
        public string[] sessionSchema;
        
        [System.Xml.Serialization.XmlElementAttribute("deviceInformationSchema")]
        public string[] deviceInformationSchema;
        
        [System.Xml.Serialization.XmlElementAttribute("deviceTextSchema")]
        public string[] deviceTextSchema;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
}

namespace Obrefen.EIPSDK.DeviceInfoSchema {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationDisplay {
        
        public graphicSizeType canvasSize;
        
        public DeviceInformationDisplayTouchable touchable;
        
        public DeviceInformationDisplayIconSize iconSize;
        
        public int dpi;
        
        public int bitdepth;
        
        public colorSpaceType colorspace;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationDisplayIconSize {
        
        public graphicSizeType large;
        
        public graphicSizeType small;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class graphicSizeType {
        
        public int width;
        
        public int height;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.obrefen.com/office/cui/deviceinformation/1")]
    public partial class DeviceInformationDisplayTouchable {
        
        public graphicSizeType offset;
        
        public graphicSizeType region;
    }
}

namespace Obrefen.EIPSDK.RegistrationApp {
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
public enum ApplicationType {
    
    [System.Xml.Serialization.XmlEnumAttribute("xeSERVICE")] Service,
    
    [System.Xml.Serialization.XmlEnumAttribute("xeACCOUNTING")] Accounting,
    
    [System.Xml.Serialization.XmlEnumAttribute("xeAUTHORIZATION")] Authorization,
    
    [System.Xml.Serialization.XmlEnumAttribute("xeAUTHENTICATION")] Authentication,
}
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void DeleteRegistrationCompletedEventHandler(object sender, DeleteRegistrationCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetInterfaceVersionCompletedEventHandler(object sender, GetInterfaceVersionCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetRegistrationCompletedEventHandler(object sender, GetRegistrationCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void ListRegistrationsCompletedEventHandler(object sender, ListRegistrationsCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void PutRegistrationCompletedEventHandler(object sender, PutRegistrationCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void UpdateRegistrationCompletedEventHandler(object sender, UpdateRegistrationCompletedEventArgs e);
