<%@ Page Language="C#" Inherits="Teltera.AdHoc.ResponseServer" %>
