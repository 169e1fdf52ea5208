/*
 * Carries the browser authentication token for a failed start as a plain settable string.
 */
using System;

namespace DRADEVIO.OpenAPISDK.MessageAuthBrowser1_5Library
{
    /// <summary> ブラウザ認証開始失敗イベント引数</summary>
    public class BrowserAuthStartErrorEventArgs : EventArgs
    {
        /// <summary> ブラウザ認証トークン</summary>
        public string BrowserAuthenticationToken
        {
            get;
            set;
        }
    }
}
