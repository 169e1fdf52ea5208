/*
 * Holds four settings objects together, each one reached through a read/write property that stores
 * and returns its backing field as is.
 */
namespace DRADEVIO.OpenAPISDK.MessageSetup1_1Library
{
    /// <summary>
    /// Having no access modifier, this class is internal to its assembly.
    /// </summary>
    class Configuration
    {
        /// <summary>
        /// The backing fields start as null, and the setters store any value, null included, with
        /// no checks.
        /// </summary>
        IF.AddressInfoNS.AddressInfo m_AddressInfo;
        IF.CommonLibrarySettingNS.CommonLibrarySetting m_CommonLibrarySetting;
        IF.DeviceCommunicationSettingNS.DeviceCommunicationSetting m_DeviceCommunicationSetting;
        IF.DeviceInfoNS.DeviceInfo m_DeviceInfo;

        public IF.AddressInfoNS.AddressInfo AddressInfo
        {
            get { return m_AddressInfo; }
            set { m_AddressInfo = value; }
        }
        public IF.CommonLibrarySettingNS.CommonLibrarySetting CommonLibrarySetting
        {
            get { return m_CommonLibrarySetting; }
            set { m_CommonLibrarySetting = value; }
        }
        public IF.DeviceCommunicationSettingNS.DeviceCommunicationSetting DeviceCommunicationSetting
        {
            get { return m_DeviceCommunicationSetting; }
            set { m_DeviceCommunicationSetting = value; }
        }
        public IF.DeviceInfoNS.DeviceInfo DeviceInfo
        {
            get { return m_DeviceInfo; }
            set { m_DeviceInfo = value; }
        }
        /// <summary>
        /// The empty constructor sets nothing, so every property reads null until it is assigned.
        /// </summary>
        public Configuration() { }
    }
}
