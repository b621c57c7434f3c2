<%@ Application Language="C#" Inherits="Aras.Client.Core.ClientHttpApplication" %>
