<%@ Application Language="C#" %>
<script runat="server">
	// Every request with a session opens (or reuses) the user's reporting session from its bearer
	// token; without one the engine would run on no user's behalf, so the request is refused.
	void Application_AcquireRequestState(object sender, EventArgs e)
	{
		if (Context.Session == null)
			return;
		Aras.Teltera.Reporting.CustomAdHocConfig.InitializeReporting();
		if (Aras.Teltera.Reporting.CustomAdHocConfig.Current == null)
		{
			Response.StatusCode = 401;
			Response.Write("A valid bearer token is required.");
			CompleteRequest();
		}
	}
</script>
