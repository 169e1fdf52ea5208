/*
 * Holds registrations for device-bound message handling, each pairing a message name and type with
 * a handler object; Add appends one, and ToArray turns the list into MessageInfo entries carrying
 * only name and type.
 */
using System.Collections;
using DRADEVIO.OpenAPISDK.ReceiveMessageLibrary;

namespace DRADEVIO.OpenAPISDK.MessageAuthBrowser3_6Library
{
    /// <summary>
    /// DevReqEventDataのリストを表すクラスです。
    /// このリストは、デバイス向けメッセージ受信処理に使用します。
    /// </summary>
    internal class DevReqEventDataList : CollectionBase
    {
        /// <summary>
        /// 指定したメッセージにイベントハンドラを追加します。
        /// </summary>
        /// <param name="messageName">メッセージ名</param>
        /// <param name="messageType">メッセージの種類</param>
        /// <param name="eventHandlerObject">処理に使用するイベントハンドラのインスタンス</param>
        /// <returns>リストのインデックスの位置</returns>
        public int Add(string messageName, MessageInfo.enumMessageType messageType, object eventHandlerObject)
        {
            // A new entry is created on every call, so registering the same name twice keeps both;
            // the returned index comes from the underlying list.
            return List.Add(new DevReqEventData(messageName, messageType, eventHandlerObject));
        }

        /// <summary>
        /// 自身のDevReqEventData一覧を表したMessageInfo一覧に変換します
        /// </summary>
        /// <returns>MessageInfo一覧</returns>
        public MessageInfo[] ToArray()
        {
            // The array is sized to the current count, so an empty list gives an empty array
            // rather than null.
            MessageInfo[] messageList = new MessageInfo[List.Count];
            int i = 0;

            foreach (DevReqEventData eventData in List)
            {
                MessageInfo mi = new MessageInfo();
                // The handler object is not copied, so callers of ToArray see names and types
                // only.
                mi.MessageName = eventData.MessageName;
                mi.MessageType = eventData.MessageType;
                messageList[i++] = mi;
            }

            return messageList;
        }
    }
}
