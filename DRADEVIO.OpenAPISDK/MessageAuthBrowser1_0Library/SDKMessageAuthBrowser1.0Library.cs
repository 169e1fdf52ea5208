using System;
using DRADEVIO.OpenAPISDK;

namespace DRADEVIO.OpenAPISDK.MessageAuthBrowser1_0Library
{
    #region delegate definition

    /// <summary>
    /// Delegate of GetScreen event
    /// </summary>
    public delegate void GetScreenEventHandler(
        Object sender,
        DevExtGetScreenEventArgs e);

    /// <summary>
    /// Delegate of SetDefaultApplicationEvent event
    /// </summary>
    public delegate void SetDefaultApplicationEventHandler(
        Object sender,
        DevExtSetDefaultApplicationEventArgs e);

    /// <summary>
    /// Delegate of NotifyCounter event
    /// </summary>
    public delegate void NotifyCounterEventHandler(
        Object sender,
        DevExtNotifyCounterEventArgs e);

    /// <summary>
    /// Delegate of NotifyCloseScreen event
    /// </summary>
    public delegate void NotifyCloseScreenEventHandler(
        Object sender,
        DevExtNotifyCloseScreenEventArgs e);

    /// <summary>
    /// Delegate of NotifyLogout event
    /// </summary>
    public delegate void NotifyLogoutEventHandler(
        Object sender,
        DevExtNotifyLogoutEventArgs e);

    /// <summary>
    /// Delegate of GetUserConfigurationEventHandler event
    /// </summary>
    public delegate void GetUserConfigurationEventHandler(
        Object sender,
        DevExtGetUserConfigurationEventArgs e);

    /// <summary>
    /// Delegate of GetCounterTicketEventHandler event
    /// </summary>
    public delegate void GetCounterTicketEventHandler(
        Object sender,
        DevExtGetCounterTicketEventArgs e);

    /// <summary>
    /// Delegate of ReturnCounterTicketEventHandler event
    /// </summary>
    public delegate void ReturnCounterTicketEventHandler(
        Object sender,
        DevExtReturnCounterTicketEventArgs e);

    /// <summary>
    /// Delegate of GetDataEventHandler event
    /// </summary>
    public delegate void GetDataEventHandler(
        Object sender,
        DevExtGetDataEventArgs e);

    /// <summary>
    /// Delegate of GetFunctionLimitationEventHandler event
    /// </summary>
    public delegate void GetFunctionLimitationEventHandler(
        Object sender,
        DevExtGetFunctionLimitationEventArgs e);

    /// <summary>
    /// Delegate of SetMyPanelInfoEventHandler event
    /// </summary>
    public delegate void SetMyPanelInfoEventHandler(
        Object sender,
        DevExtSetMyPanelInfoEventArgs e);
    #endregion
}
