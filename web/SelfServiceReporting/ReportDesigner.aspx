<%@ Page Language="C#" Inherits="Aras.Teltera.Reporting.InnovatorPage" %>
<script runat="server">
	public override string AccessRights
	{
		get { return Aras.Teltera.Reporting.CustomAdHocConfig.Current.GetAccessRightsByReportId(ReportId); }
	}
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Report Designer</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="accessRights" value="<%= AccessRights %>" />
<ssr:InnovatorAdHocReportDesigner ID="ReportDesigner" runat="server" />
</form>
</body>
</html>
