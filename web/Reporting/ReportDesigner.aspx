<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>ReportDesigner</title></head>
<body>
<form id="form1" runat="server">
<tlt:ReportDesigner ID="ReportDesigner" runat="server" />
</form>
</body>
</html>
