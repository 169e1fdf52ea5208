<%@ WebService Language="C#" Class="ValdaRex.Client" %>
