<%@ Page Language="C#" ValidateRequest="false" EnableSessionState="false" EnableViewState="false" %><script runat="server">
	// The vault server entry (parts 024 and 031): the request is answered by the vault, the page writes nothing.
	protected override void Render(HtmlTextWriter writer)
	{
		new Aras.Web.Vault.WebVaultServer(Context).WebVaultMain();
	}
</script>