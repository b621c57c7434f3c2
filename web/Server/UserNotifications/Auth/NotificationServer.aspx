<%@ Page Language="C#" Inherits="Aras.Web.Server.InnovatorServer" %>
