<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>ReportList</title></head>
<body>
<form id="form1" runat="server">
<tlt:ReportList ID="ReportList" runat="server" />
</form>
</body>
</html>
