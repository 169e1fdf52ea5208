namespace DRADEVIO.OpenAPISDK.MessageAuth3_6Library
{
    using System;
    using System.Collections;
    using DRADEVIO.OpenAPISDK.ReceiveMessageLibrary;

    /// <summary>
    /// It holds data for an event.
    /// </summary>
    internal struct DevReqEventData
    {
        #region Constructor
        public DevReqEventData(string messageName, MessageInfo.enumMessageType messageType, object eventHandlerObject)
        {
            this.MessageName = messageName;
            this.MessageType = messageType;
            this.EventHandlerObject = eventHandlerObject;
        }
        #endregion Constructor


        #region Variables
        /// <summary>
        /// An event message
        /// </summary>
        public string MessageName;

        /// <summary>
        /// A type of an event message
        /// </summary>
        public MessageInfo.enumMessageType MessageType;

        /// <summary>
        /// An event handler
        /// </summary>
        public object EventHandlerObject;
        #endregion Variables
    }


    /// <summary>
    /// The event data list
    /// </summary>
    internal class DevReqEventDataList : CollectionBase
    {
        #region Method
        /// <summary>
        /// Add an item
        /// </summary>
        /// <param name="messageName">Reads content to messageName.MessageName.</param>
        /// <param name="messageType">Reads content to messageName.MessageType.</param>
        /// <param name="eventHandlerObject">Reads content to messageName.eventHandlerObject.</param>
        /// <returns>Index value of added item.</returns>
        public int Add(string messageName, MessageInfo.enumMessageType messageType, object eventHandlerObject)
        {
            // Items are added in call order and duplicates are not checked, so registering the
            // same message name twice yields two entries; the returned index is the position in
            // the underlying list.
            return this.List.Add(new DevReqEventData(messageName, messageType, eventHandlerObject));
        }

        /// <summary>
        /// Output as "MessageNameList" Array Type
        /// </summary>
        /// <returns>It returns Array.</returns>
        public MessageInfo[] ToArray()
        {
            // The array is sized to the current count; if the list is empty, an empty array is
            // returned rather than null.
            MessageInfo[] msgInfoArray = new MessageInfo[List.Count];
            int msgInfoArrayCnt = 0;
            // Every element is cast to DevReqEventData here, so only items added through Add may
            // be stored in this list.
            foreach (DevReqEventData eventData in List)
            {
                // Each entry gets a new MessageInfo, so later edits to the returned array do not
                // change the stored items; the handler object is not carried over.
                MessageInfo tmpMsgInfo = new MessageInfo();
                tmpMsgInfo.MessageName = eventData.MessageName;
                tmpMsgInfo.MessageType = eventData.MessageType;
                msgInfoArray[msgInfoArrayCnt++] = tmpMsgInfo;
            }
            return msgInfoArray;
        }
        #endregion Method
    }
}
