<%@ WebService Language="C#" Class="Aras.Server.Core.ConflictDetection.ConflictDetectionWebService" %>
