<%@ Page Language="C#" Inherits="Teltera.AdHoc.Webservices.WebServiceProxy" %>
