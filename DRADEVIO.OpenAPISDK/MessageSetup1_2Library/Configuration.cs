/*
 * Groups address, common library, device communication and device info settings in one internal
 * object; each property reads or replaces its backing field directly, with no checks, defaults or
 * side effects, so the object holds whatever a caller last assigned.
 */
using DRADEVIO.OpenAPISDK.MessageSetup1_2Library.IF.AddressInfoNS;
using DRADEVIO.OpenAPISDK.MessageSetup1_2Library.IF.CommonLibrarySettingNS;
using DCSIF = DRADEVIO.OpenAPISDK.MessageSetup1_2Library.IF.DeviceCommunicationSettingNS;
using DISIF = DRADEVIO.OpenAPISDK.MessageSetup1_2Library.IF.DeviceInfoNS;

namespace DRADEVIO.OpenAPISDK.MessageSetup1_2Library
{
    /// <summary>
    /// Nothing here creates the settings objects, so a caller must assign each property before
    /// other code reads it.
    /// </summary>
    internal class Configuration
    {
        AddressInfo m_AddressInfo;
        CommonLibrarySetting m_CommonLibrarySetting;
        DCSIF.DeviceCommunicationSetting m_DeviceCommunicationSetting;
        DISIF.DeviceInfo m_DeviceInfo;

        #region 公開プロパティ
        /// <summary>
        /// The setter accepts any value and the getter returns the field as stored, so the
        /// properties may be set in any order.
        /// </summary>
        public AddressInfo AddressInfo
        {
            get { return m_AddressInfo; }
            set { m_AddressInfo = value; }
        }
        public CommonLibrarySetting CommonLibrarySetting
        {
            get { return m_CommonLibrarySetting; }
            set { m_CommonLibrarySetting = value; }
        }
        public DCSIF.DeviceCommunicationSetting DeviceCommunicationSetting
        {
            get { return m_DeviceCommunicationSetting; }
            set { m_DeviceCommunicationSetting = value; }
        }
        public DISIF.DeviceInfo DeviceInfo
        {
            get { return m_DeviceInfo; }
            set { m_DeviceInfo = value; }
        }
        #endregion
    }
}
