/*
 * Holds how many browser authentication polling retries have failed; the setter accepts any int
 * unchanged.
 */
using System;

namespace DRADEVIO.OpenAPISDK.MessageAuthBrowser1_5Library
{
    /// <summary> ブラウザ認証リトライ失敗イベント引数</summary>
    public class BrowserAuthRetryFailedEventArgs : System.EventArgs
    {
        /// <summary> ブラウザ認証ポーリングリトライ失敗回数 </summary>
        public int BrowserAuthRetryFailedCount
        {
            get;
            set;
        }
    }
}
