namespace DRADEVIO.OpenAPISDK.MessageAuth3_6Library
{
    using System;
    using DRADEVIO.OpenAPISDK.MessageAuth3_6Library.IF.DevResExtGetUserConfigurationNS;
    using DRADEVIO.OpenAPISDK.MessageAuth3_6Library.IF.DevReqExtGetUserConfigurationNS;

    /// <summary>
    /// Provides data for the event that occurs when AotatMA ApplicationManager receives a "DevExtGetUserConfiguration" request message from the device.
    /// </summary>
    public class DevExtGetUserConfigurationEventArgs : EventArgs
    {
        #region Variable
        /// <summary>
        /// It has IP-address of the device that issued the request message.
        /// </summary>
        public string IPAddress;

        /// <summary>
        /// Request message.
        /// </summary>
        public DevReqExtGetUserConfiguration Request;

        /// <summary>
        /// Response message.
        /// </summary>
        /// <remarks>
        /// Please set the result of processing of this request message.
        /// </remarks>
        public DevResExtGetUserConfiguration Response;
        #endregion
    }
}
