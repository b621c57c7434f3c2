<%@ WebService Language="C#" Class="Teltera.AdHoc.Webservices.ReportRenderer" %>
