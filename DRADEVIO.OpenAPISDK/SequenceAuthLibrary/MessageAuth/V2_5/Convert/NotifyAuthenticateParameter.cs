/*
 * Builds an external-request authentication notification message from a sequence-library
 * notify-authenticate request by copying a fixed set of same-named properties from one to the
 * other. The class has a private constructor, so it is used only through its static ToReqMessage
 * method. That method creates a new message and hands a table of paired property paths, the input
 * and the output to CopyValue.
 */
namespace DRADEVIO.OpenAPISDK.SequenceAuthLibrary.MessageAuth.V2_5.Convert
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// external request notification specifications parameter conversion process
    /// </summary>
    class NotifyAuthenticateParameter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private NotifyAuthenticateParameter()
        {
        }

        /// <summary>
        /// external request notification specification coversion to message
        /// </summary>
        /// <param name="input">external request notification authentication parameters</param>
        /// <returns>message</returns>
        public static DRADEVIO.OpenAPISDK.MessageAuth2_5Library.IF.AppReqExtNotifyAuthenticateNS.AppReqExtNotifyAuthenticate ToReqMessage(
            DRADEVIO.OpenAPISDK.SequenceAuthLibrary.IF.ReqNotifyAuthenticateNS.ReqNotifyAuthenticate input)
        {
            // Each row pairs a property path on the message type with the same-named property path
            // on the request type. Converting another field means adding a row here.
            string[,] copyParam = {
                {"AppReqExtNotifyAuthenticate.ApplicationRegistration", "ReqNotifyAuthenticate.ApplicationRegistration"},
                {"AppReqExtNotifyAuthenticate.AuthenticationDevice"   , "ReqNotifyAuthenticate.AuthenticationDevice"   },
                {"AppReqExtNotifyAuthenticate.ConfirmConnectType"     , "ReqNotifyAuthenticate.ConfirmConnectType"     },
                {"AppReqExtNotifyAuthenticate.AuthenticationState"    , "ReqNotifyAuthenticate.AuthenticationState"    },
                {"AppReqExtNotifyAuthenticate.User"                   , "ReqNotifyAuthenticate.User"                   },
                {"AppReqExtNotifyAuthenticate.Track"                  , "ReqNotifyAuthenticate.Track"                  },
                {"AppReqExtNotifyAuthenticate.Message"                , "ReqNotifyAuthenticate.Message"                },
                {"AppReqExtNotifyAuthenticate.UserInformation"        , "ReqNotifyAuthenticate.UserInformation"        },
                {"AppReqExtNotifyAuthenticate.AnyParameterList"       , "ReqNotifyAuthenticate.AnyParameterList"       }
            };

            // A new message is created on every call. Properties not named in the table keep their
            // default values.
            DRADEVIO.OpenAPISDK.MessageAuth2_5Library.IF.AppReqExtNotifyAuthenticateNS.AppReqExtNotifyAuthenticate output =
                new DRADEVIO.OpenAPISDK.MessageAuth2_5Library.IF.AppReqExtNotifyAuthenticateNS.AppReqExtNotifyAuthenticate();

            // All copying is done by CopyValue, driven by the table above. The true flag is passed
            // through unchanged.
            new CopyValue().CopyTo(true, copyParam, input, output);

            return output;
        }
    }
}
