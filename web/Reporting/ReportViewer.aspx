<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>ReportViewer</title></head>
<body>
<form id="form1" runat="server">
<tlt:ReportViewer ID="ReportViewer" runat="server" />
</form>
</body>
</html>
