<%@ Page Language="C#" Inherits="Aras.Tools.ProxyPageHandler" %>
