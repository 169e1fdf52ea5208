<%@ WebService Language="C#" Class="PrintRelease.AuthServer" %>
