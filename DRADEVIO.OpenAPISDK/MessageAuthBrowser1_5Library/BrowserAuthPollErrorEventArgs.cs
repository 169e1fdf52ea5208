/*
 * Holds how many times browser authentication polling has failed; the count is set without any
 * range check.
 */
using System;

namespace DRADEVIO.OpenAPISDK.MessageAuthBrowser1_5Library
{
    /// <summary> ブラウザ認証ポーリングエラーイベント引数</summary>
    public class BrowserAuthPollErrorEventArgs : EventArgs
    {
        /// <summary> ブラウザ認証ポーリング失敗回数 </summary>
        public int BrowserAuthPollErrorCount
        {
            get;
            set;
        }
    }
}
