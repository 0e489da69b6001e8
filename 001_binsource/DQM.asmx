<%@ WebService Language="C#" Class="PublicAPI.DQM" %>
