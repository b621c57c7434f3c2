<%@ WebService Language="C#" Class="ClientHelperService.ClientHelper" %>
