<%@ WebHandler Language="C#" Class="Aras.Client.HttpHandlers.TimeZoneMappingHandler" %>
