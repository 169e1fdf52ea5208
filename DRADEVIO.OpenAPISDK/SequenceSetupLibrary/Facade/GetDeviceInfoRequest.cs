/*
 * Reads a device's description through a setup client shared per address, and converts it between
 * the message type in IF.DeviceInfoNS and the facade DeviceInfo model. Send clears the NACK state,
 * checks that the protocol is set up for DeviceInfo, applies that protocol to the shared client,
 * and returns either the client's result or null after it stores a NACK. The first static
 * ToDeviceInfo reads the message section by section, skips null sections and parses numeric
 * strings and enum codes. The second builds the message from the model and writes numbers and enum
 * codes back as strings. Some entries are filtered in one direction only, so a round trip does not
 * return every item unchanged.
 */
using System;
using System.Collections.Generic;


using DRADEVIO.OpenAPISDK.CommonLibrary;
using DRADEVIO.OpenAPISDK.CommonLibrary.Log;
using DRADEVIO.OpenAPISDK.CommonLibrary.Facade;
using DRADEVIO.OpenAPISDK.CommonLibrary.Facade.DeviceInfos;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.InputDeviceInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.JobLogInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.LogVersionNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.UserContactNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.ScannerInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.SupportFunctionNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.HDDNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.AuthenticationDeviceNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.CapabilityNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.MediaInfoListNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.ScanFunctionInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.AuthenticationInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.DeviceInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.OpenAPIInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.NetworkInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.PanelInformationNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.MediaInfoNS;

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.Facade
{
    /// <summary>本体から機器情報を取得するクラス。</summary>
    public class GetDeviceInfoRequest : SetupAppRequest
    {
        #region コンストラクタ
        /// <summary> コンストラクタ </summary>
        public GetDeviceInfoRequest()
        {
            // Gives each instance the fixed message name through the inherited m_MessageName
            // field. No other member of this class reads the field again.
            m_MessageName = "AppReqExtGetDeviceInfo";
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 本体から機情報を取得します。
        /// </summary>
        /// <param name="address">アドレス</param>
        /// <returns>DeviceInfo</returns>
        public DeviceInfo Send(string address)
        {
            // Clear the previous result first, so a reused request never reports a stale NACK
            // after a successful send.
            m_NackError = null;
            // Both NACK fields change together at each point in Send, so after a call either both
            // are cleared or both describe the same NACK.
            m_HasNackError = false;

            // The protocol must be configured for DeviceInfo before any client is fetched.
            // Otherwise the call fails early with InvalidOperationException.
            if (ClientProtocol.FunctionVersion.ApplicationType != ApplicationType.DeviceInfo)
                throw new InvalidOperationException("ApplicationType is invalid value in ClientProtocol.FunctionVersion property. : " + ClientProtocol.FunctionVersion.ApplicationType);

            // The client is shared per address through the manager, so this request's protocol is
            // applied to it before each call.
            SetupClient client = SetupClientManager.GetSetupClient(address);
            // SetClientProtocol runs after the ApplicationType check, so the shared client is
            // handed only a protocol that has already passed that check.
            client.SetClientProtocol(this.ClientProtocol);

            // GetSetupClient and SetClientProtocol run before the try, so any exception they raise
            // goes to the caller and does not become a NACK result.
            try
            {
                // Only a NACK from the device is caught. Any other exception reaches the caller.
                return client.GetDeviceInfo();
            }
            catch (SDKLibraryNackException ne)
            {
                // The exception is stored rather than rethrown, so Send returns normally and the
                // caller decides how to report the device's refusal.
                m_NackError = ne;
                // The flag is set next to the stored exception so a caller can test the flag alone
                // before reading the exception.
                m_HasNackError = true;
            }
            // Null means the device answered with a NACK. Callers check m_HasNackError and
            // m_NackError for the details.
            return null;
        }
        #endregion

        #region 変換メソッド
        /// <summary>
        /// DeviceInfoに変更を行います。
        /// </summary>
        /// <param name="source">変換するDeviceInfo。</param>
        /// <returns>変換後のDeviceInfo</returns>
        public static DeviceInfo ToDeviceInfo(DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceInfoNS.DeviceInfo source)
        {
            // Every section below is optional. A missing section leaves the matching part of dst
            // at its constructor defaults rather than null.
            if (source == null) throw new ArgumentNullException("source");

            // Later steps write straight into dst.Scan, dst.Panel, dst.Authentication, dst.Print
            // and the other parts without creating them, so this code relies on the DeviceInfo
            // constructor to supply those sub-objects.
            DeviceInfo dst = new DeviceInfo();

            // With no DeviceInformation section, ProductName, ProductID, MacAddress and SerialNo
            // keep their constructor values.
            if (source.DeviceInformation != null)
            {
                // Strings are assigned without change, so a null or empty value in the message
                // becomes a null or empty value on dst.
                dst.ProductName = source.DeviceInformation.ProductName;
                dst.ProductID = source.DeviceInformation.ProductID;
                // DeviceID is stored as MacAddress here, and the reverse conversion maps it back
                // the same way.
                dst.MacAddress = source.DeviceInformation.DeviceID;
                // SerialNo keeps the same name on both sides. Only DeviceID changes name, becoming
                // MacAddress.
                dst.SerialNo = source.DeviceInformation.SerialNo;
            }

            // Color is converted with OAPConvert.ONOFF and Adf with OAPConvert.OFFON. The reverse
            // conversion uses the same helper for each field, so each flag is read and written in
            // matching form.
            if (source.ScannerInformation != null)
            {
                dst.Scan.IsColor = OAPConvert.ONOFF(source.ScannerInformation.Color);
                dst.Scan.IsAdf = OAPConvert.OFFON(source.ScannerInformation.Adf);

                // Max and Min are checked apart from each other, so a message that carries only
                // Min still sets the two minimum values and leaves the maximum values at their
                // defaults.
                if (source.ScannerInformation.ReadingSize != null)
                {
                    // A Max element whose X or Y is null or not a number makes decimal.Parse
                    // throw. The exception leaves ToDeviceInfo, and no partly built result is
                    // returned.
                    if (source.ScannerInformation.ReadingSize.Max != null)
                    {
                        // The invariant culture keeps "215.9" meaning 215.9 on machines whose
                        // culture uses a comma separator. The reverse conversion writes with the
                        // same culture so values round-trip.
                        dst.Scan.ReadingSize.MaxHorizontal = decimal.Parse(source.ScannerInformation.ReadingSize.Max.X, System.Globalization.CultureInfo.InvariantCulture);
                        // MaxVertical comes from Y and MaxHorizontal from X. The reverse
                        // conversion writes them back to the same coordinates.
                        dst.Scan.ReadingSize.MaxVertical = decimal.Parse(source.ScannerInformation.ReadingSize.Max.Y, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (source.ScannerInformation.ReadingSize.Min != null)
                    {
                        // The minimum values use the same invariant-culture parsing as the
                        // maximum, so for example "148.0" becomes 148.0m.
                        dst.Scan.ReadingSize.MinHorizontal = decimal.Parse(source.ScannerInformation.ReadingSize.Min.X, System.Globalization.CultureInfo.InvariantCulture);
                        dst.Scan.ReadingSize.MinVertical = decimal.Parse(source.ScannerInformation.ReadingSize.Min.Y, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }

            // The version is read only when both the OpenAPIInformation section and its
            // ProtocolVersion element are present. Otherwise dst.OpenAPI.Version keeps its
            // constructor values.
            if (source.OpenAPIInformation != null && source.OpenAPIInformation.ProtocolVersion != null)
            {
                // int.Parse uses the default integer style here, so "2" gives 2, but "2.0" or a
                // null string throws.
                dst.OpenAPI.Version.Major = int.Parse(source.OpenAPIInformation.ProtocolVersion.Major);
                dst.OpenAPI.Version.Minor = int.Parse(source.OpenAPIInformation.ProtocolVersion.Minor);
            }

            // When this section exists, AuthSetting, TrackSetting and RenewalFlug must all hold
            // integers, because each one is parsed without a null or format check.
            if (source.AuthenticationInformation != null)
            {
                // The int value is cast straight to the enum with no range check, so an unknown
                // code becomes an undefined enum value instead of failing.
                dst.Authentication.UserAuthentication = (UserAuthenticationType)int.Parse(source.AuthenticationInformation.AuthSetting);
                dst.Authentication.TrackAuthentication = (TrackAuthenticationType)int.Parse(source.AuthenticationInformation.TrackSetting);

                // The list wrapper and its inner collection are both checked, so a section with no
                // server list just leaves AuthenticationServers as the constructor made it.
                if (source.AuthenticationInformation.AuthenticationServerInformationList != null && source.AuthenticationInformation.AuthenticationServerInformationList.AuthenticationServerInformation != null)
                {
                    foreach (SequenceSetupLibrary.IF.Common.AuthenticationInformationNS.AuthenticationServerInformation item in source.AuthenticationInformation.AuthenticationServerInformationList.AuthenticationServerInformation)
                    {
                        // Servers are appended in message order. For example Index "2" with
                        // ServerName "srv" becomes AuthenticationServerInfo(2, "srv"). A repeated
                        // index is added again, not merged.
                        dst.Authentication.AuthenticationServers.Add(new AuthenticationServerInfo(int.Parse(item.Index), item.ServerName));
                    }
                }
                // RenewalFlug is parsed as a long into RenewalCount, and the reverse conversion
                // writes RenewalCount back with ToString into RenewalFlug.
                dst.Authentication.RenewalCount = long.Parse(source.AuthenticationInformation.RenewalFlug);
                // PublicSetting, BoxAdmin and PublicInfo go through OAPConvert.OFFON, and the
                // reverse conversion writes these three with the same helper.
                dst.Authentication.AllowChangePublicUserSetting = OAPConvert.OFFON(source.AuthenticationInformation.PublicSetting);
                dst.Authentication.AllowBoxAdmin = OAPConvert.OFFON(source.AuthenticationInformation.BoxAdmin);
                dst.Authentication.AllowPublicUser = OAPConvert.OFFON(source.AuthenticationInformation.PublicInfo);
            }

            // Each part of the panel section, sizes, color and language, is checked on its own, so
            // a partial panel description fills only what it carries.
            if (source.PanelInformation != null)
            {
                if (source.PanelInformation.PhysicalSize != null)
                {
                    // AllowDecimalPoint lets "480.0" parse as 480, but any nonzero fractional
                    // digit such as "480.5" throws OverflowException. No culture is passed, so the
                    // current culture decides the decimal separator.
                    dst.Panel.PhysicalWidth = int.Parse(source.PanelInformation.PhysicalSize.X, System.Globalization.NumberStyles.AllowDecimalPoint);
                    dst.Panel.PhysicalHeight = int.Parse(source.PanelInformation.PhysicalSize.Y, System.Globalization.NumberStyles.AllowDecimalPoint);
                }
                // Logical size is parsed with the same AllowDecimalPoint rule as the physical
                // size, so "800.00" gives 800.
                if (source.PanelInformation.LogicalSize != null)
                {
                    dst.Panel.LogicalWidth = int.Parse(source.PanelInformation.LogicalSize.X, System.Globalization.NumberStyles.AllowDecimalPoint);
                    dst.Panel.LogicalHeight = int.Parse(source.PanelInformation.LogicalSize.Y, System.Globalization.NumberStyles.AllowDecimalPoint);
                }
                // Depth uses plain int.Parse without AllowDecimalPoint, so unlike the sizes above,
                // "24.0" throws FormatException here while "24" gives 24.
                if (source.PanelInformation.ColorInformation != null)
                {
                    dst.Panel.IsColor = OAPConvert.ONOFF(source.PanelInformation.ColorInformation.Color);
                    dst.Panel.ColorDepth = int.Parse(source.PanelInformation.ColorInformation.Depth);
                }
                if (source.PanelInformation.PanelLanguageSetting != null)
                {
                    // This overload of ToPanelLanguage takes the message's language string. The
                    // reverse conversion calls the overload that takes the model's language value.
                    dst.Panel.Language = CommonLibrary.Facade.OAPConvert.ToPanelLanguage(source.PanelInformation.PanelLanguageSetting.CurrentLanguage);
                }
            }

            // Network.MacAddress is filled from NetworkInformation. It is separate from
            // dst.MacAddress, which comes from DeviceInformation.DeviceID, so the two can differ.
            if (source.NetworkInformation != null)
            {
                dst.Network.MacAddress = source.NetworkInformation.MacAddress;
                // DnsEnable goes through ONOFF here and the reverse conversion writes it back
                // through ONOFF.
                dst.Network.EnableDns = OAPConvert.ONOFF(source.NetworkInformation.DnsEnable);
            }

            // Each list below only sets flags to true, so a mode the message leaves out stays at
            // whatever the constructor gave it.
            if (source.ScanFunctionInformation != null)
            {
                if (source.ScanFunctionInformation.ColorModeList != null && source.ScanFunctionInformation.ColorModeList.ColorMode != null)
                {
                    // A code listed twice sets the same flag twice with no other effect, and the
                    // order of codes in the message does not matter.
                    foreach (string item in source.ScanFunctionInformation.ColorModeList.ColorMode)
                    {
                        // Unknown numeric codes fall to default and are ignored, but a non-numeric
                        // entry throws FormatException. The same applies to the file type,
                        // resolution and transfer protocol lists below.
                        switch ((ScanColorType)int.Parse(item))
                        {
                            case ScanColorType.FullColor: dst.Scan.Function.Color.FullColor = true; break;
                            case ScanColorType.Black: dst.Scan.Function.Color.Black = true; break;
                            case ScanColorType.BiColor: dst.Scan.Function.Color.BiColor = true; break;
                            case ScanColorType.MonoColor: dst.Scan.Function.Color.MonoColor = true; break;
                            default: break;
                        }
                    }
                }

                // The file type list works like the color list: each known code switches on one of
                // the four flags Pdf, CompactPdf, Jpeg or Tiff.
                if (source.ScanFunctionInformation.FileTypeList != null && source.ScanFunctionInformation.FileTypeList.FileType != null)
                {
                    foreach (string item in source.ScanFunctionInformation.FileTypeList.FileType)
                    {
                        switch ((ScanFileType)int.Parse(item))
                        {
                            case ScanFileType.Pdf: dst.Scan.Function.FileType.Pdf = true; break;
                            case ScanFileType.CompactPdf: dst.Scan.Function.FileType.CompactPdf = true; break;
                            case ScanFileType.Jpeg: dst.Scan.Function.FileType.Jpeg = true; break;
                            case ScanFileType.Tiff: dst.Scan.Function.FileType.Tiff = true; break;
                            default: break;
                        }
                    }
                }

                // Each of the five known resolution codes switches on the matching Dpi flag. Any
                // other code is passed over.
                if (source.ScanFunctionInformation.ResolutionList != null && source.ScanFunctionInformation.ResolutionList.Resolution != null)
                {
                    foreach (string item in source.ScanFunctionInformation.ResolutionList.Resolution)
                    {
                        switch ((ScanResolutionType)int.Parse(item))
                        {
                            case ScanResolutionType.Dpi200x100: dst.Scan.Function.Resolution.Dpi200x100 = true; break;
                            case ScanResolutionType.Dpi200x200: dst.Scan.Function.Resolution.Dpi200x200 = true; break;
                            case ScanResolutionType.Dpi300x300: dst.Scan.Function.Resolution.Dpi300x300 = true; break;
                            case ScanResolutionType.Dpi400x400: dst.Scan.Function.Resolution.Dpi400x400 = true; break;
                            case ScanResolutionType.Dpi600x600: dst.Scan.Function.Resolution.Dpi600x600 = true; break;
                            default: break;
                        }
                    }
                }

                // Only Ftp and WebDav are recognized. Any other protocol code in the list leaves
                // no trace in dst.
                if (source.ScanFunctionInformation.TransferProtocolList != null && source.ScanFunctionInformation.TransferProtocolList.TransferProtocol != null)
                {
                    foreach (string item in source.ScanFunctionInformation.TransferProtocolList.TransferProtocol)
                    {
                        switch ((ScanTransferProtocolType)int.Parse(item))
                        {
                            case ScanTransferProtocolType.Ftp: dst.Scan.Function.TransferProtocol.Ftp = true; break;
                            case ScanTransferProtocolType.WebDav: dst.Scan.Function.TransferProtocol.WebDav = true; break;
                            default: break;
                        }
                    }
                }
            }

            // InternalNumber in the message maps to InternalPhoneNumber in the model. The other
            // three contact fields keep their names.
            if (source.UserContact != null)
            {
                dst.UserContact.Contact = source.UserContact.Contact;
                dst.UserContact.InternalPhoneNumber = source.UserContact.InternalNumber;
                dst.UserContact.Location = source.UserContact.Location;
                dst.UserContact.Name = source.UserContact.Name;
            }

            // Each of the nine support flags is converted with OFFON, and the reverse conversion
            // writes all nine back with OFFON.
            if (source.SupportFunction != null)
            {
                dst.SupportFunction.Scan = OAPConvert.OFFON(source.SupportFunction.Scan);
                dst.SupportFunction.Print = OAPConvert.OFFON(source.SupportFunction.Print);
                dst.SupportFunction.Copy = OAPConvert.OFFON(source.SupportFunction.Copy);
                dst.SupportFunction.Fax = OAPConvert.OFFON(source.SupportFunction.Fax);
                dst.SupportFunction.Fax2 = OAPConvert.OFFON(source.SupportFunction.Fax2);
                dst.SupportFunction.SipFax = OAPConvert.OFFON(source.SupportFunction.SipFax);
                dst.SupportFunction.IFax = OAPConvert.OFFON(source.SupportFunction.IFax);
                // The message field IpAddressFax and the model field IPAddressFax differ only in
                // letter case.
                dst.SupportFunction.IPAddressFax = OAPConvert.OFFON(source.SupportFunction.IpAddressFax);
                dst.SupportFunction.UsbHostBoard = OAPConvert.OFFON(source.SupportFunction.UsbHostBoard);
            }

            if (source.HDD != null)
            {
                // Only the installed flag of the HDD section is carried into the model.
                dst.Hdd.Installed = OAPConvert.OFFON(source.HDD.Installed);
            }

            // Devices are appended to dst.Authentication.AuthenticationDevices, the same
            // collection the reverse conversion reads back.
            if (source.AuthenticationDeviceList != null && source.AuthenticationDeviceList.AuthenticationDevice != null)
            {
                foreach (SequenceSetupLibrary.IF.Common.AuthenticationDeviceNS.AuthenticationDevice item in source.AuthenticationDeviceList.AuthenticationDevice)
                {
                    // Only devices reported as installed are added. Uninstalled entries leave no
                    // trace in AuthenticationDevices, so the reverse conversion cannot send them
                    // back.
                    if (OAPConvert.OFFON(item.Installed))
                    {
                        // The constructor takes product, manufacturer, serial number and firmware
                        // version. The Installed value read above is not passed to it.
                        AuthenticationDeviceInfo authDeviceInfo = new AuthenticationDeviceInfo(item.Product, item.Manufacturer, item.SerialNum, item.FwVersion);
                        dst.Authentication.AuthenticationDevices.Add(authDeviceInfo);
                    }
                }
            }

            if (source.Capability != null)
            {
                // Capability is replaced here, not filled in, so papers are only collected on the
                // new instance.
                dst.Capability = new CapabilityInfo(OAPConvert.OFFON(source.Capability.Color));
                // Papers are converted one by one with PaperConverter.ToPaperType and kept in
                // message order, and each element is converted separately.
                if (source.Capability.MediaInfoList != null && source.Capability.MediaInfoList.MediaInfo != null)
                {
                    foreach (SequenceSetupLibrary.IF.Common.MediaInfoNS.MediaInfo item in source.Capability.MediaInfoList.MediaInfo)
                    {
                        dst.Capability.Papers.Add(PaperConverter.ToPaperType(item));
                    }
                }
            }

            if (source.PrintFunctionInformation != null)
            {
                // Interpreters are appended in message order, with LangFamily parsed and cast to
                // PrintFileFormatType with no range check.
                if (source.PrintFunctionInformation.InterpreterInfoList != null && source.PrintFunctionInformation.InterpreterInfoList.InterpreterInfo != null)
                {
                    foreach (SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.InterpreterInfo item in source.PrintFunctionInformation.InterpreterInfoList.InterpreterInfo)
                    {
                        // Level, version and description stay strings. Only LangFamily is parsed,
                        // so a non-numeric family throws FormatException.
                        dst.Print.Function.Interpreters.Add(new CommonLibrary.Facade.DeviceInfos.InterpreterInfo((PrintFileFormatType)int.Parse(item.LangFamily), item.LangLevel, item.LangVersion, item.LangDescription));
                    }
                }
                if (source.PrintFunctionInformation.PrintProtocol != null)
                {
                    // Every raw port is kept, disabled ones included, with its enable flag. The
                    // reverse conversion then sends only the enabled ones back.
                    if (source.PrintFunctionInformation.PrintProtocol.RawPortInfoList != null && source.PrintFunctionInformation.PrintProtocol.RawPortInfoList.RawPortInfo != null)
                    {
                        foreach (SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.RawPortInfo rawPort in source.PrintFunctionInformation.PrintProtocol.RawPortInfoList.RawPortInfo)
                        {
                            // Index and PortNo are parsed as integers. For example Index "1" and
                            // PortNo "9100" become RawInfo(1, flag, 9100).
                            CommonLibrary.Facade.DeviceInfos.RawInfo rawInfo = new CommonLibrary.Facade.DeviceInfos.RawInfo(int.Parse(rawPort.Index), OAPConvert.OFFON(rawPort.Enable), int.Parse(rawPort.PortNo));
                            dst.Print.Function.Protocol.Raws.Add(rawInfo);
                        }
                    }

                    // The LPR port and queues are read only when the device reports LPR as
                    // enabled. Otherwise Lpr keeps whatever default the DeviceInfo constructor
                    // gave it. Queues reported as disabled are dropped, so indexes in Queues can
                    // have gaps.
                    if (source.PrintFunctionInformation.PrintProtocol.LprInfo != null && OAPConvert.ONOFF(source.PrintFunctionInformation.PrintProtocol.LprInfo.Enable))
                    {
                        // Lpr is replaced by a new instance built from the port, so queues
                        // collected below go only onto this new instance.
                        dst.Print.Function.Protocol.Lpr = new LprInfo(int.Parse(source.PrintFunctionInformation.PrintProtocol.LprInfo.PortNo));
                        if (source.PrintFunctionInformation.PrintProtocol.LprInfo.QueueList != null && source.PrintFunctionInformation.PrintProtocol.LprInfo.QueueList.Queue != null)
                        {
                            foreach (SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.Queue queue in source.PrintFunctionInformation.PrintProtocol.LprInfo.QueueList.Queue)
                            {
                                if (OAPConvert.ONOFF(queue.Enable))
                                {
                                    // A kept queue is built from its parsed Index and its Name.
                                    // For example Index "3" and Name "lp" become LprQueueInfo(3,
                                    // "lp").
                                    dst.Print.Function.Protocol.Lpr.Queues.Add(new LprQueueInfo(int.Parse(queue.Index), queue.Name));
                                }
                            }
                        }
                    }

                    // IPP details, authentication, URIs and operations are read only when IPP is
                    // enabled. Otherwise Ipp keeps its default instance.
                    if (source.PrintFunctionInformation.PrintProtocol.IppInfo != null && OAPConvert.OFFON(source.PrintFunctionInformation.PrintProtocol.IppInfo.Enable))
                    {
                        // Ipp is replaced with a new instance built from name, location, info and
                        // the accepting-job flag, and the later steps fill that instance.
                        dst.Print.Function.Protocol.Ipp = new IppInfo(source.PrintFunctionInformation.PrintProtocol.IppInfo.PrinterName,
                            source.PrintFunctionInformation.PrintProtocol.IppInfo.Location, 
                            source.PrintFunctionInformation.PrintProtocol.IppInfo.Info, 
                            OAPConvert.ONOFF(source.PrintFunctionInformation.PrintProtocol.IppInfo.AcceptingJob));
                        // Authentication details are copied only when IppAuthentication is present
                        // and its Enable passes OFFON. Otherwise the new Ipp instance keeps its
                        // own authentication defaults.
                        if (source.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication != null && OAPConvert.OFFON(source.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.Enable))
                        {
                            // AuthenticationType is parsed and cast to IppAuthenticationType with
                            // no range check. The password is copied as given.
                            dst.Print.Function.Protocol.Ipp.IppAuthentication.AuthenticationType = (IppAuthenticationType)int.Parse(source.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.AuthenticationType);
                            dst.Print.Function.Protocol.Ipp.IppAuthentication.UserName = source.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.UserName;
                            dst.Print.Function.Protocol.Ipp.IppAuthentication.UserPassword = source.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.Password;
                            dst.Print.Function.Protocol.Ipp.IppAuthentication.Realm = source.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.Realm;
                        }
                        if (source.PrintFunctionInformation.PrintProtocol.IppInfo.PrinterUriList != null && source.PrintFunctionInformation.PrintProtocol.IppInfo.PrinterUriList.PrinterUri != null)
                        {
                            foreach (SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.PrinterUri printerUri in source.PrintFunctionInformation.PrintProtocol.IppInfo.PrinterUriList.PrinterUri)
                            {
                                // Entries with an empty UriInfo are skipped, so Uris can hold
                                // fewer items than the device list and indexes can have gaps. A
                                // null UriInfo is not equal to string.Empty, so it still reaches
                                // the IppUriInfo constructor.
                                if (printerUri.UriInfo != string.Empty)
                                {
                                    // Index is parsed as an integer and the URI text is handed to
                                    // the IppUriInfo constructor as it stands.
                                    IppUriInfo uriInfo = new IppUriInfo(int.Parse(printerUri.Index), printerUri.UriInfo);
                                    dst.Print.Function.Protocol.Ipp.Uris.Add(uriInfo);
                                }
                            }
                        }
                        if (source.PrintFunctionInformation.PrintProtocol.IppInfo.OperationList != null && source.PrintFunctionInformation.PrintProtocol.IppInfo.OperationList.Operation != null)
                        {
                            foreach (SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.Operation operation in source.PrintFunctionInformation.PrintProtocol.IppInfo.OperationList.Operation)
                            {
                                // Every operation is kept, enabled or not, with its parsed index,
                                // enable flag and Type cast to IppSupportOperationType.
                                IppSupportOperationInfo supportOpInfo = new IppSupportOperationInfo(int.Parse(operation.Index), OAPConvert.ONOFF(operation.Enable), (IppSupportOperationType)int.Parse(operation.Type));
                                dst.Print.Function.Protocol.Ipp.SupportOperations.Add(supportOpInfo);
                            }
                        }
                    }
                }
            }

            // InputStringLimitation is a plain string on source, so only null is checked. An empty
            // or non-numeric value throws FormatException.
            if (source.InputStringLimitation != null)
            {
                dst.Panel.LanguageInputLimitation = (LanguageInputLimitationType)int.Parse(source.InputStringLimitation);
            }

            // Both JobLogInformation and its LogVersion must be present, or the job log version
            // keeps its constructor values.
            if (source.JobLogInformation != null && source.JobLogInformation.LogVersion != null)
            {
                dst.JobLog.Version.Major = int.Parse(source.JobLogInformation.LogVersion.Major);
                dst.JobLog.Version.Minor = int.Parse(source.JobLogInformation.LogVersion.Minor);
            }

            // All three levels are null-checked so a device without browser input information
            // leaves BrowserInputDevices as the constructor made it.
            if (source.InputDeviceInformation != null && source.InputDeviceInformation.BrowserInputDeviceInformation != null 
                && source.InputDeviceInformation.BrowserInputDeviceInformation.InputDevice != null) 
            {
                foreach (SequenceSetupLibrary.IF.Common.InputDeviceInformationNS.InputDevice inputDev in source.InputDeviceInformation.BrowserInputDeviceInformation.InputDevice)
                {
                    // Each input device is built from its enable flag and a type code cast to
                    // InputDeviceType with no range check.
                    InputDeviceInfo browserInput = new InputDeviceInfo(OAPConvert.OFFON(inputDev.Enable), (InputDeviceType)int.Parse(inputDev.InputDeviceType));
                    dst.Input.BrowserInputDevices.Add(browserInput);
                }
            }

            // dst is returned even when every section was missing, holding only constructor
            // defaults.
            return dst;
        }

        /// <summary>
        /// DeviceInfoに変更を行います。
        /// </summary>
        /// <param name="source">変換するDeviceInfo。</param>
        /// <returns>変換後のDeviceInfo</returns>
        public static DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceInfoNS.DeviceInfo ToDeviceInfo(DeviceInfo source)
        {
            // No null check on source, so a null argument fails with NullReferenceException on the
            // first property access. Every section is always created, even when empty, so the
            // message carries all elements.
            DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceInfoNS.DeviceInfo dst = new DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceInfoNS.DeviceInfo();

            // Each section below is created new on dst, so the message is built fresh and shares
            // no wrapper objects with source.
            dst.DeviceInformation = new DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.DeviceInformationNS.DeviceInformation();
            dst.DeviceInformation.ProductName = source.ProductName;
            dst.DeviceInformation.ProductID = source.ProductID;
            // MacAddress goes back into DeviceID, matching the forward mapping.
            dst.DeviceInformation.DeviceID = source.MacAddress;
            dst.DeviceInformation.SerialNo = source.SerialNo;

            dst.ScannerInformation = new SequenceSetupLibrary.IF.Common.ScannerInformationNS.ScannerInformation();
            // The same helper pair as in the forward direction is used, ONOFF for Color and OFFON
            // for Adf.
            dst.ScannerInformation.Color = OAPConvert.ONOFF(source.Scan.IsColor);
            dst.ScannerInformation.Adf = OAPConvert.OFFON(source.Scan.IsAdf);
            // Max and Min are always written. The forward conversion reads each only when present,
            // so both come back on a round trip.
            dst.ScannerInformation.ReadingSize = new SequenceSetupLibrary.IF.Common.ScannerInformationNS.ReadingSize();
            dst.ScannerInformation.ReadingSize.Max = new SequenceSetupLibrary.IF.Common.ScannerInformationNS.Max();
            // Invariant-culture output keeps the dot separator. For example 215.9m becomes
            // "215.9", which the forward decimal.Parse reads back as 215.9.
            dst.ScannerInformation.ReadingSize.Max.X = source.Scan.ReadingSize.MaxHorizontal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            dst.ScannerInformation.ReadingSize.Max.Y = source.Scan.ReadingSize.MaxVertical.ToString(System.Globalization.CultureInfo.InvariantCulture);
            dst.ScannerInformation.ReadingSize.Min = new SequenceSetupLibrary.IF.Common.ScannerInformationNS.Min();
            dst.ScannerInformation.ReadingSize.Min.X = source.Scan.ReadingSize.MinHorizontal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            dst.ScannerInformation.ReadingSize.Min.Y = source.Scan.ReadingSize.MinVertical.ToString(System.Globalization.CultureInfo.InvariantCulture);

            dst.OpenAPIInformation = new SequenceSetupLibrary.IF.Common.OpenAPIInformationNS.OpenAPIInformation();
            dst.OpenAPIInformation.ProtocolVersion = new SequenceSetupLibrary.IF.Common.OpenAPIInformationNS.ProtocolVersion();
            // Major and minor are written as plain integer strings, for example 3 becomes "3",
            // which the forward int.Parse accepts.
            dst.OpenAPIInformation.ProtocolVersion.Major = source.OpenAPI.Version.Major.ToString();
            dst.OpenAPIInformation.ProtocolVersion.Minor = source.OpenAPI.Version.Minor.ToString();

            dst.AuthenticationInformation = new SequenceSetupLibrary.IF.Common.AuthenticationInformationNS.AuthenticationInformation();
            // Enum values are sent as their integer codes, the form the forward conversion parses
            // and casts back.
            dst.AuthenticationInformation.AuthSetting = ((int)source.Authentication.UserAuthentication).ToString();
            dst.AuthenticationInformation.TrackSetting = ((int)source.Authentication.TrackAuthentication).ToString();
            // The server list is created even when there are no servers, so the message carries an
            // empty list rather than none.
            dst.AuthenticationInformation.AuthenticationServerInformationList = new SequenceSetupLibrary.IF.Common.AuthenticationInformationNS.AuthenticationServerInformationList();
            foreach (AuthenticationServerInfo serverInfo in source.Authentication.AuthenticationServers)
            {
                SequenceSetupLibrary.IF.Common.AuthenticationInformationNS.AuthenticationServerInformation serverSettingInfo = new SequenceSetupLibrary.IF.Common.AuthenticationInformationNS.AuthenticationServerInformation();
                // The index is written as a string and ServerName is copied unchanged, so a server
                // survives a round trip with the same index and name.
                serverSettingInfo.Index = serverInfo.Index.ToString();
                serverSettingInfo.ServerName = serverInfo.ServerName;
                dst.AuthenticationInformation.AuthenticationServerInformationList.Add(serverSettingInfo);
            }
            // RenewalCount is written with ToString into RenewalFlug, which the forward conversion
            // parses back as a long.
            dst.AuthenticationInformation.RenewalFlug = source.Authentication.RenewalCount.ToString();
            dst.AuthenticationInformation.PublicSetting = OAPConvert.OFFON(source.Authentication.AllowChangePublicUserSetting);
            dst.AuthenticationInformation.BoxAdmin = OAPConvert.OFFON(source.Authentication.AllowBoxAdmin);
            dst.AuthenticationInformation.PublicInfo = OAPConvert.OFFON(source.Authentication.AllowPublicUser);

            dst.PanelInformation = new SequenceSetupLibrary.IF.Common.PanelInformationNS.PanelInformation();
            dst.PanelInformation.PhysicalSize = new SequenceSetupLibrary.IF.Common.PanelInformationNS.PhysicalSize();
            // Panel sizes are written as integer strings, for example 480 becomes "480", which the
            // forward parse with AllowDecimalPoint reads back unchanged.
            dst.PanelInformation.PhysicalSize.X = source.Panel.PhysicalWidth.ToString();
            dst.PanelInformation.PhysicalSize.Y = source.Panel.PhysicalHeight.ToString();
            dst.PanelInformation.LogicalSize = new SequenceSetupLibrary.IF.Common.PanelInformationNS.LogicalSize();
            dst.PanelInformation.LogicalSize.X = source.Panel.LogicalWidth.ToString();
            dst.PanelInformation.LogicalSize.Y = source.Panel.LogicalHeight.ToString();
            dst.PanelInformation.ColorInformation = new SequenceSetupLibrary.IF.Common.PanelInformationNS.ColorInformation();
            dst.PanelInformation.ColorInformation.Color = OAPConvert.ONOFF(source.Panel.IsColor);
            // Depth is written as an integer string, the only form the plain forward int.Parse
            // accepts.
            dst.PanelInformation.ColorInformation.Depth = source.Panel.ColorDepth.ToString();
            dst.PanelInformation.PanelLanguageSetting = new SequenceSetupLibrary.IF.Common.PanelInformationNS.PanelLanguageSetting();
            dst.PanelInformation.PanelLanguageSetting.CurrentLanguage = CommonLibrary.Facade.OAPConvert.ToPanelLanguage(source.Panel.Language);

            dst.NetworkInformation = new SequenceSetupLibrary.IF.Common.NetworkInformationNS.NetworkInformation();
            // Only Network.MacAddress is written here. dst.MacAddress went into DeviceID above.
            dst.NetworkInformation.MacAddress = source.Network.MacAddress;
            dst.NetworkInformation.DnsEnable = OAPConvert.ONOFF(source.Network.EnableDns);

            dst.ScanFunctionInformation = new SequenceSetupLibrary.IF.Common.ScanFunctionInformationNS.ScanFunctionInformation();
            // Codes are added in a fixed order, BiColor, Black, FullColor, GrayScale, MonoColor.
            // The forward switch ignores order.
            dst.ScanFunctionInformation.ColorModeList = new SequenceSetupLibrary.IF.Common.ScanFunctionInformationNS.ColorModeList();
            // The reverse conversion writes GrayScale, but the forward switch has no GrayScale
            // case. A GrayScale flag set here is lost when the device description is read back.
            if (source.Scan.Function.Color.BiColor == true)
            {
                dst.ScanFunctionInformation.ColorModeList.Add(((int)ScanColorType.BiColor).ToString());
            }
            if (source.Scan.Function.Color.Black == true)
            {
                dst.ScanFunctionInformation.ColorModeList.Add(((int)ScanColorType.Black).ToString());
            }
            if (source.Scan.Function.Color.FullColor == true)
            {
                dst.ScanFunctionInformation.ColorModeList.Add(((int)ScanColorType.FullColor).ToString());
            }
            if (source.Scan.Function.Color.GrayScale == true)
            {
                dst.ScanFunctionInformation.ColorModeList.Add(((int)ScanColorType.GrayScale).ToString());
            }
            if (source.Scan.Function.Color.MonoColor == true)
            {
                dst.ScanFunctionInformation.ColorModeList.Add(((int)ScanColorType.MonoColor).ToString());
            }


            // Each enabled file type adds its integer code. With no flag set, the list goes out
            // empty.
            dst.ScanFunctionInformation.FileTypeList = new SequenceSetupLibrary.IF.Common.ScanFunctionInformationNS.FileTypeList();
            if (source.Scan.Function.FileType.CompactPdf == true)
            {
                dst.ScanFunctionInformation.FileTypeList.Add(((int)ScanFileType.CompactPdf).ToString());
            }
            if (source.Scan.Function.FileType.Jpeg == true)
            {
                dst.ScanFunctionInformation.FileTypeList.Add(((int)ScanFileType.Jpeg).ToString());
            }
            if (source.Scan.Function.FileType.Pdf == true)
            {
                dst.ScanFunctionInformation.FileTypeList.Add(((int)ScanFileType.Pdf).ToString());
            }
            if (source.Scan.Function.FileType.Tiff == true)
            {
                dst.ScanFunctionInformation.FileTypeList.Add(((int)ScanFileType.Tiff).ToString());
            }

            // Each of the five Dpi flags that is true adds its code, so a model with only
            // Dpi300x300 set sends a single entry.
            dst.ScanFunctionInformation.ResolutionList = new SequenceSetupLibrary.IF.Common.ScanFunctionInformationNS.ResolutionList();
            if (source.Scan.Function.Resolution.Dpi200x100 == true)
            {
                dst.ScanFunctionInformation.ResolutionList.Add(((int)ScanResolutionType.Dpi200x100).ToString());
            }
            if (source.Scan.Function.Resolution.Dpi200x200 == true)
            {
                dst.ScanFunctionInformation.ResolutionList.Add(((int)ScanResolutionType.Dpi200x200).ToString());
            }
            if (source.Scan.Function.Resolution.Dpi300x300 == true)
            {
                dst.ScanFunctionInformation.ResolutionList.Add(((int)ScanResolutionType.Dpi300x300).ToString());
            }
            if (source.Scan.Function.Resolution.Dpi400x400 == true)
            {
                dst.ScanFunctionInformation.ResolutionList.Add(((int)ScanResolutionType.Dpi400x400).ToString());
            }
            if (source.Scan.Function.Resolution.Dpi600x600 == true)
            {
                dst.ScanFunctionInformation.ResolutionList.Add(((int)ScanResolutionType.Dpi600x600).ToString());
            }

            // Only Ftp and WebDav exist in the model, so at most two codes are sent.
            dst.ScanFunctionInformation.TransferProtocolList = new SequenceSetupLibrary.IF.Common.ScanFunctionInformationNS.TransferProtocolList();
            if (source.Scan.Function.TransferProtocol.Ftp == true)
            {
                dst.ScanFunctionInformation.TransferProtocolList.Add(((int)ScanTransferProtocolType.Ftp).ToString());
            }
            if (source.Scan.Function.TransferProtocol.WebDav == true)
            {
                dst.ScanFunctionInformation.TransferProtocolList.Add(((int)ScanTransferProtocolType.WebDav).ToString());
            }

            // InternalPhoneNumber goes back into InternalNumber, the reverse of the forward
            // mapping.
            dst.UserContact = new SequenceSetupLibrary.IF.Common.UserContactNS.UserContact();
            dst.UserContact.Contact = source.UserContact.Contact;
            dst.UserContact.InternalNumber = source.UserContact.InternalPhoneNumber;
            dst.UserContact.Location = source.UserContact.Location;
            dst.UserContact.Name = source.UserContact.Name;

            // The nine support flags are written with OFFON, matching how the forward conversion
            // reads them.
            dst.SupportFunction = new SequenceSetupLibrary.IF.Common.SupportFunctionNS.SupportFunction();
            dst.SupportFunction.Scan = OAPConvert.OFFON(source.SupportFunction.Scan);
            dst.SupportFunction.Print = OAPConvert.OFFON(source.SupportFunction.Print);
            dst.SupportFunction.Copy = OAPConvert.OFFON(source.SupportFunction.Copy);
            dst.SupportFunction.Fax = OAPConvert.OFFON(source.SupportFunction.Fax);
            dst.SupportFunction.Fax2 = OAPConvert.OFFON(source.SupportFunction.Fax2);
            dst.SupportFunction.SipFax = OAPConvert.OFFON(source.SupportFunction.SipFax);
            dst.SupportFunction.IFax = OAPConvert.OFFON(source.SupportFunction.IFax);
            // IPAddressFax in the model is written to IpAddressFax in the message.
            dst.SupportFunction.IpAddressFax = OAPConvert.OFFON(source.SupportFunction.IPAddressFax);
            dst.SupportFunction.UsbHostBoard = OAPConvert.OFFON(source.SupportFunction.UsbHostBoard);

            // HDD carries only the installed flag, written with OFFON.
            dst.HDD = new SequenceSetupLibrary.IF.Common.HDDNS.HDD();
            dst.HDD.Installed = OAPConvert.OFFON(source.Hdd.Installed);

            // The list is created even when no device qualifies, so an empty list is sent.
            dst.AuthenticationDeviceList = new SequenceSetupLibrary.IF.DeviceInfoNS.AuthenticationDeviceList();
            foreach (AuthenticationDeviceInfo item in source.Authentication.AuthenticationDevices)
            {
                // Uninstalled devices are omitted, which mirrors the forward conversion that only
                // collects installed ones.
                if (item.Installed)
                {
                    SequenceSetupLibrary.IF.Common.AuthenticationDeviceNS.AuthenticationDevice authDevice = new SequenceSetupLibrary.IF.Common.AuthenticationDeviceNS.AuthenticationDevice();
                    // Inside this branch item.Installed is true, so every device sent carries the
                    // same installed value.
                    authDevice.Installed = OAPConvert.OFFON(item.Installed);
                    authDevice.Product = item.Product;
                    authDevice.Manufacturer = item.Manufacturer;
                    // SerialNo and FirmwareVersion in the model map to SerialNum and FwVersion in
                    // the message.
                    authDevice.SerialNum = item.SerialNo;
                    authDevice.FwVersion = item.FirmwareVersion;
                    dst.AuthenticationDeviceList.Add(authDevice);
                }
            }

            // The capability color flag is written with OFFON, matching the forward read.
            dst.Capability = new SequenceSetupLibrary.IF.Common.CapabilityNS.Capability();
            dst.Capability.Color = OAPConvert.OFFON(source.Capability.IsColor);
            dst.Capability.MediaInfoList = new SequenceSetupLibrary.IF.Common.MediaInfoListNS.MediaInfoList();
            foreach (PaperType paperType in source.Capability.Papers)
            {
                // Papers go through PaperConverter.ToMediaInfo in model order, the reverse of
                // ToPaperType in the forward conversion.
                dst.Capability.MediaInfoList.Add(PaperConverter.ToMediaInfo(paperType));
            }

            dst.PrintFunctionInformation = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.PrintFunctionInformation();
            // Interpreters are written in model order with no filtering, so every entry in the
            // model reaches the message.
            dst.PrintFunctionInformation.InterpreterInfoList = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.InterpreterInfoList();
            foreach (CommonLibrary.Facade.DeviceInfos.InterpreterInfo info in source.Print.Function.Interpreters)
            {
                SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.InterpreterInfo item = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.InterpreterInfo();
                // FileFormat is sent as its integer code, which the forward conversion parses and
                // casts back to PrintFileFormatType.
                item.LangFamily = ((int)info.FileFormat).ToString();
                item.LangLevel = info.Level;
                item.LangVersion = info.Version;
                item.LangDescription = info.Description;
                dst.PrintFunctionInformation.InterpreterInfoList.Add(item);
            }
            dst.PrintFunctionInformation.PrintProtocol = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.PrintProtocol();
            dst.PrintFunctionInformation.PrintProtocol.RawPortInfoList = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.RawPortInfoList();
            foreach (CommonLibrary.Facade.DeviceInfos.RawInfo rawInfo in source.Print.Function.Protocol.Raws)
            {
                // Disabled raw ports are not sent, so the message lists only enabled ports.
                if (rawInfo.Enabled)
                {
                    SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.RawPortInfo rawPort = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.RawPortInfo();
                    // Inside this branch Enabled is true, so every raw port sent carries the same
                    // enable value.
                    rawPort.Enable = OAPConvert.OFFON(rawInfo.Enabled);
                    rawPort.Index = rawInfo.Index.ToString();
                    // Index and port number are written as integer strings, for example port 9100
                    // becomes "9100".
                    rawPort.PortNo = rawInfo.Port.ToString();
                    dst.PrintFunctionInformation.PrintProtocol.RawPortInfoList.Add(rawPort);
                }
            }

            dst.PrintFunctionInformation.PrintProtocol.LprInfo = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.LprInfo();
            // Enable uses ONOFF, the same helper the forward conversion checks before it reads the
            // LPR port and queues.
            dst.PrintFunctionInformation.PrintProtocol.LprInfo.Enable = OAPConvert.ONOFF(source.Print.Function.Protocol.Lpr.Enabled);
            // Port and queue list are written only when LPR is enabled. Otherwise only the Enable
            // flag is sent.
            if (source.Print.Function.Protocol.Lpr.Enabled)
            {
                dst.PrintFunctionInformation.PrintProtocol.LprInfo.PortNo = source.Print.Function.Protocol.Lpr.Port.ToString();
                dst.PrintFunctionInformation.PrintProtocol.LprInfo.QueueList = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.QueueList();
                foreach (CommonLibrary.Facade.DeviceInfos.LprQueueInfo lprQueue in source.Print.Function.Protocol.Lpr.Queues)
                {
                    SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.Queue queue = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.Queue();
                    // Each queue keeps its own enable flag here, but the forward conversion keeps
                    // only enabled queues, so disabled queues vanish on a round trip.
                    queue.Enable = OAPConvert.ONOFF(lprQueue.Enabled);
                    queue.Index = lprQueue.Index.ToString();
                    queue.Name = lprQueue.Name;
                    dst.PrintFunctionInformation.PrintProtocol.LprInfo.QueueList.Add(queue);
                }
            }

            dst.PrintFunctionInformation.PrintProtocol.IppInfo = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.IppInfo();
            // Enable uses OFFON, the same helper the forward conversion checks before it reads the
            // IPP details.
            dst.PrintFunctionInformation.PrintProtocol.IppInfo.Enable = OAPConvert.OFFON(source.Print.Function.Protocol.Ipp.Enabled);
            // With IPP disabled, only the Enable flag is sent and no name, authentication, URIs or
            // operations are included.
            if (source.Print.Function.Protocol.Ipp.Enabled)
            {
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.PrinterName = source.Print.Function.Protocol.Ipp.PrinterName;
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.Location = source.Print.Function.Protocol.Ipp.PrinterLocation;
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.Info = source.Print.Function.Protocol.Ipp.PrinterInfomation;
                // AcceptingJob uses ONOFF, matching the forward IppInfo constructor argument.
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.AcceptingJob = OAPConvert.ONOFF(source.Print.Function.Protocol.Ipp.AcceptingJob);
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.IppAuthentication();
                // The authentication element is always created when IPP is enabled. Its Enable
                // flag uses OFFON, as the forward check does.
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.Enable = OAPConvert.OFFON(source.Print.Function.Protocol.Ipp.IppAuthentication.Enabled);
                // Credentials are written only when IPP authentication is enabled. Otherwise only
                // its Enable flag is sent.
                if (source.Print.Function.Protocol.Ipp.IppAuthentication.Enabled)
                {
                    dst.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.UserName = source.Print.Function.Protocol.Ipp.IppAuthentication.UserName;
                    dst.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.Password = source.Print.Function.Protocol.Ipp.IppAuthentication.UserPassword;
                    dst.PrintFunctionInformation.PrintProtocol.IppInfo.IppAuthentication.Realm = source.Print.Function.Protocol.Ipp.IppAuthentication.Realm;
                }
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.PrinterUriList = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.PrinterUriList();
                foreach (IppUriInfo uriInfo in source.Print.Function.Protocol.Ipp.Uris)
                {
                    SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.PrinterUri printerUri = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.PrinterUri();
                    // The index is written for every URI entry, even when no URI text follows.
                    printerUri.Index = uriInfo.Index.ToString();
                    // A null Uri leaves UriInfo unset. The forward conversion then keeps the entry
                    // only if UriInfo is not string.Empty.
                    if (uriInfo.Uri != null)
                    {
                        // AbsoluteUri writes the Uri's canonical absolute form, so the text sent
                        // can differ in case or escaping from the string first parsed.
                        printerUri.UriInfo = uriInfo.Uri.AbsoluteUri;
                    }
                    dst.PrintFunctionInformation.PrintProtocol.IppInfo.PrinterUriList.Add(printerUri);
                }
                // Every operation is written, enabled or not, matching the forward conversion that
                // keeps all of them.
                dst.PrintFunctionInformation.PrintProtocol.IppInfo.OperationList = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.OperationList();
                foreach (IppSupportOperationInfo operation in source.Print.Function.Protocol.Ipp.SupportOperations)
                {
                    SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.Operation supportOperation = new SequenceSetupLibrary.IF.Common.PrintFunctionInformationNS.Operation();
                    supportOperation.Enable = OAPConvert.ONOFF(operation.Enabled);
                    supportOperation.Index = operation.Index.ToString();
                    // The operation is sent as its integer code, which the forward conversion
                    // casts back to IppSupportOperationType.
                    supportOperation.Type = ((int)operation.Operation).ToString();
                    dst.PrintFunctionInformation.PrintProtocol.IppInfo.OperationList.Add(supportOperation);
                }
            }

            // The enum value is sent as its numeric code, which the forward conversion casts back
            // the same way.
            dst.InputStringLimitation = ((int)source.Panel.LanguageInputLimitation).ToString();

            // The job log version is always written, so a round trip carries the model's major and
            // minor values.
            dst.JobLogInformation = new SequenceSetupLibrary.IF.DeviceInfoNS.JobLogInformation();
            dst.JobLogInformation.LogVersion = new SequenceSetupLibrary.IF.Common.LogVersionNS.LogVersion();
            // Major and minor are written as integer strings that the forward int.Parse reads
            // back.
            dst.JobLogInformation.LogVersion.Major = source.JobLog.Version.Major.ToString();
            dst.JobLogInformation.LogVersion.Minor = source.JobLog.Version.Minor.ToString();

            // The browser input container is created before the null check, so it exists in the
            // message even when the model has no list.
            dst.InputDeviceInformation = new SequenceSetupLibrary.IF.Common.InputDeviceInformationNS.InputDeviceInformation();
            dst.InputDeviceInformation.BrowserInputDeviceInformation = new SequenceSetupLibrary.IF.Common.InputDeviceInformationNS.BrowserInputDeviceInformation();
            // The null check keeps a missing browser input list from throwing. The empty container
            // is still sent.
            if (null != source.Input.BrowserInputDevices)
            {
                foreach (InputDeviceInfo browserInputInfo in source.Input.BrowserInputDevices)
                {
                    DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.InputDeviceInformationNS.InputDevice browserInputDev = new DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.InputDeviceInformationNS.InputDevice();
                    // The device type goes out as its integer code and Enable uses OFFON, matching
                    // the forward read.
                    browserInputDev.InputDeviceType = ((int)browserInputInfo.Type).ToString();
                    browserInputDev.Enable = OAPConvert.OFFON(browserInputInfo.Enabled);
                    dst.InputDeviceInformation.BrowserInputDeviceInformation.Add(browserInputDev);
                }
            }

            // The returned message holds every top-level section, each built new by this method.
            return dst;
        }
        #endregion
    }
}
