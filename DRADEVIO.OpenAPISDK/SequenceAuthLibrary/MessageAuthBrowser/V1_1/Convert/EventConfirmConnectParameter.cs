/*
 * Converts ConfirmConnect data between the SDK interface types and the browser 1.1 device
 * extension messages. Each static method builds a table of property paths, creates an empty target
 * and passes both objects and the table to CopyValue, which performs the copy; the class holds no
 * state and cannot be instantiated.
 */
using System;
using System.Collections.Generic;
using DRADEVIO.OpenAPISDK.SequenceAuthLibrary.IF.ReqConfirmConnectNS;
using DRADEVIO.OpenAPISDK.MessageAuthBrowser1_1Library.EntityNS;
using DRADEVIO.OpenAPISDK.MessageAuthBrowser1_1Library.IF.DevReqExtConfirmConnectNS;
using DRADEVIO.OpenAPISDK.SequenceAuthLibrary.IF.ResConfirmConnectNS;
using DRADEVIO.OpenAPISDK.MessageAuthBrowser1_1Library.IF.DevResExtConfirmConnectNS;

namespace DRADEVIO.OpenAPISDK.SequenceAuthLibrary.MessageAuthBrowser.V1_1.Convert
{
    /// <summary>
    /// ConfirmConnectの変換クラス
    /// </summary>
    class EventConfirmConnectParameter
    {
        /// <summary>
        /// インスタンスを作成
        /// </summary>
        private EventConfirmConnectParameter()
        {
        }
        public static DevResExtConfirmConnect ToResMessage(ResConfirmConnect input)
        {
            // Rows list the device message path first and the SDK interface path second; the same
            // column order is kept in ToReqSdkIF.
            string[,] list =
            {
                { "DevResExtConfirmConnect.Result", "ResConfirmConnect.Result" },
            };
            DevResExtConfirmConnect output = new DevResExtConfirmConnect();
            new CopyValue().CopyTo(true, list, input,output);

            return output;
        }
        public static ReqConfirmConnect ToReqSdkIF(DevReqExtConfirmConnect input)
        {
            string[,] list =
            {
                { "DevReqExtConfirmConnect.ApplicationRegistration", "ReqConfirmConnect.ApplicationRegistration" },
                { "DevReqExtConfirmConnect.DeviceInformation", "ReqConfirmConnect.DeviceInformation" }
            };
            ReqConfirmConnect output = new ReqConfirmConnect();
            // The flag is false here but true in ToResMessage.
            new CopyValue().CopyTo(false, list, input, output);

            return output;
        }
    }
}
