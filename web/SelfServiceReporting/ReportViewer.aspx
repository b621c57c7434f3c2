<%@ Page Language="C#" Inherits="Aras.Teltera.Reporting.InnovatorPage" %>
<script runat="server">
	public override string AccessRights
	{
		get { return Aras.Teltera.Reporting.CustomAdHocConfig.Current.GetAccessRightsByReportId(ReportId); }
	}
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Report Viewer</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="accessRights" value="<%= AccessRights %>" />
<tlt:ReportViewer ID="ReportViewer" runat="server" />
</form>
</body>
</html>
