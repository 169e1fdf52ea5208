/*
 * Keeps message subscriptions, each a name, a message type and a handler object, in an untyped
 * CollectionBase list, and turns them into a MessageInfo array. Add wraps its arguments in a
 * DevReqEventData struct and stores it through base.List, so each entry is boxed. ToArray later
 * unboxes the entries in insertion order and copies only the name and type into new MessageInfo
 * objects, leaving the handler object behind.
 */
using System.Collections.Generic;
using System.Collections;

using DRADEVIO.OpenAPISDK.ReceiveMessageLibrary;

namespace DRADEVIO.OpenAPISDK.MessageAuthBrowser1_5Library
{
    /// <summary>
    /// メッセージイベント情報構造体
    /// </summary>
    struct DevReqEventData
    {
        /// <summary> メッセージ名 </summary>
        public string MessageName;
        /// <summary> メッセージ種別 </summary>
        public MessageInfo.enumMessageType MessageType;
        /// <summary> デリゲートオブジェクト </summary>
        public object EventHandlerObject;

        /// <summary>
        /// メッセージイベント情報構造体コンストラクタ
        /// </summary>
        /// <param name="messageName">メッセージ名</param>
        /// <param name="messageType">メッセージ種別</param>
        /// <param name="eventHandlerObject">デリゲートオブジェクト</param>
        public DevReqEventData(string messageName,
                                MessageInfo.enumMessageType messageType,
                                object eventHandlerObject)
        {
            this.MessageName = messageName;
            this.MessageType = messageType;
            this.EventHandlerObject = eventHandlerObject;
        }
    }

    /// <summary>メッセージイベント情報構造体リスト</summary>
    class DevReqEventDataList : CollectionBase
    {
        /// <summary>
        /// メッセージイベント情報構造体リストのリストに情報構造体を追加する
        /// </summary>
        /// <param name="messageName">メッセージ名</param>
        /// <param name="messageType">メッセージ種別</param>
        /// <param name="eventHandlerObject">デリゲートオブジェクト</param>
        public int Add(string messageName,
                        MessageInfo.enumMessageType messageType,
                        object eventHandlerObject)
        {
            // Returns the zero-based position of the new entry; names and types are not checked
            // for duplicates, so the same message can be added twice.
            return base.List.Add(new DevReqEventData(messageName, messageType, eventHandlerObject));
        }

        /// <summary>
        /// メッセージイベント情報構造体リストのリストを配列に変換し、
        /// メッセージイベント情報構造体リストのリストを変換した配列を返す
        /// </summary>
        public MessageInfo[] ToArray()
        {
            // The array is sized from the current count, so an empty list gives a zero-length
            // array, not null.
            MessageInfo[] devreqEvents = new MessageInfo[base.List.Count];
            int index = 0;
            // Each boxed element is cast back to DevReqEventData, and index advances with it, so
            // array order matches Add order.
            foreach (DevReqEventData eventData in base.List)
            {
                // EventHandlerObject has no counterpart in MessageInfo here, so only the name and
                // type survive the conversion.
                MessageInfo newEvent = new MessageInfo();
                newEvent.MessageName = eventData.MessageName;
                newEvent.MessageType = eventData.MessageType;
                devreqEvents[index++] = newEvent;
            }

            return devreqEvents;
        }
    }
}
