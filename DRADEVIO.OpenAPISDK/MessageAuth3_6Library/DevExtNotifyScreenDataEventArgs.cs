namespace DRADEVIO.OpenAPISDK.MessageAuth3_6Library
{
    using System;
    using DRADEVIO.OpenAPISDK.MessageAuth3_6Library.IF.DevResExtNotifyScreenDataNS;
    using DRADEVIO.OpenAPISDK.MessageAuth3_6Library.IF.DevReqExtNotifyScreenDataNS;

    /// <summary>
    /// Provides data for the event that occurs when AotatMA ApplicationManager receives a "DevExtNotifyScreenData" request message from the device.
    /// </summary>
    public class DevExtNotifyScreenDataEventArgs : EventArgs
    {
        #region Variable
        /// <summary>
        /// It has IP-address of the device that issued the request message.
        /// </summary>
        public string IPAddress;

        /// <summary>
        /// Request message.
        /// </summary>
        public DevReqExtNotifyScreenData Request;

        /// <summary>
        /// Response message.
        /// </summary>
        /// <remarks>
        /// Please set the result of processing of this request message.
        /// </remarks>
        public DevResExtNotifyScreenData Response;
        #endregion
    }
}
