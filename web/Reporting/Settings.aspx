<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Settings</title></head>
<body>
<form id="form1" runat="server">
<tlt:SettingsControl ID="SettingsControl" runat="server" />
</form>
</body>
</html>
