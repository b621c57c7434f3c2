<%@ Page Language="C#" Inherits="Aras.Client.Core.IncludeNamespaceResolver" %>
