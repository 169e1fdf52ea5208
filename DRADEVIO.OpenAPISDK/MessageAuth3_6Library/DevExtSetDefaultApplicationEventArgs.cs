namespace DRADEVIO.OpenAPISDK.MessageAuth3_6Library
{
    using System;
    using DRADEVIO.OpenAPISDK.MessageAuth3_6Library.IF.DevResExtSetDefaultApplicationNS;
    using DRADEVIO.OpenAPISDK.MessageAuth3_6Library.IF.DevReqExtSetDefaultApplicationNS;

    /// <summary>
    /// Provides data for the event that occurs when AotatMA ApplicationManager receives a "DevExtSetDefaultApplication" request message from the device.
    /// </summary>
    public class DevExtSetDefaultApplicationEventArgs : EventArgs
    {
        #region Variable
        /// <summary>
        /// It has IP-address of the device that issued the request message.
        /// </summary>
        public string IPAddress;

        /// <summary>
        /// Request message.
        /// </summary>
        public DevReqExtSetDefaultApplication Request;

        /// <summary>
        /// Response message.
        /// </summary>
        /// <remarks>
        /// Please set the result of processing of this request message.
        /// </remarks>
        public DevResExtSetDefaultApplication Response;
        #endregion
    }
}
