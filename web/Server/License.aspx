<%@ Page Language="C#" Inherits="Aras.Server.Core.LicenseHttpHandler" %>
