<%@ WebService Language="C#" Class="PublicAPI.Probe" %>
