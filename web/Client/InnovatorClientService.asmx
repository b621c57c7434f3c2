<%@ WebService Language="C#" Class="Aras.Client.Core.InnovatorClientService" %>
