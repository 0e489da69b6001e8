<%@ WebService Language="C#" Class="WebServices.PublicAPIService" %>
