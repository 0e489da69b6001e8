<%@ WebService Language="C#" Class="PublicAPI.PipSoapProbe" %>
