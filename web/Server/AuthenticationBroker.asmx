<%@ WebService Language="C#" Class="Aras.Server.Core.BrokerService.AuthenticationBroker" %>
