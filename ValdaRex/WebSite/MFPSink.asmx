<%@ WebService Language="C#" Class="ValdaRex.MFPSink" %>
