<%@ WebService Language="C#" Class="Aras.Server.Licensing.LicenseManagerWebService" %>
