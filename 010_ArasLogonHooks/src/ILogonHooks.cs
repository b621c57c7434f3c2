/*
 * Declares the contract a logon hook fulfils: it receives the application configuration document,
 * answers client configuration queries by key, and supplies HTML and a JavaScript handler for
 * dialogs chosen by an integer code.
 */
#define CODE_ANALYSIS

namespace Aras.LogonHooks
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "Logon")]
    public interface ILogonHooks
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        void SetApplicationCfg(System.Xml.XmlDocument config);
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
        object Client_config(string key, object value);
        string GetHtmlForUI(int dt);
        string GetJSHandlerForUI(int dt);
    }
}
