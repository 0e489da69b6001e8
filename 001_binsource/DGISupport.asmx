<%@ WebService Language="C#" Class="PublicAPI.DGISupport" %>
