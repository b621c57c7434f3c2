namespace Aras.PDFTron.BrokerService
{
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Net;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AuthenticationBrokerSoap12", Namespace="http://tempuri.org/")]
    internal partial class AuthenticationBroker : System.Web.Services.Protocols.SoapHttpClientProtocol, IAuthenticationBroker {
        
        /// <remarks/>
        public AuthenticationBroker(Uri innovatorUri, CookieContainer cookieContainer) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = string.Concat(innovatorUri.AbsoluteUri, "AuthenticationBroker.asmx");
            this.CookieContainer = cookieContainer ?? new CookieContainer();
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ValidateFileDownloadTokenAndPromote", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param, string userName, string userPassword) {
            object[] results = this.Invoke("ValidateFileDownloadTokenAndPromote", new object[] {
                        token,
                        param,
                        userName,
                        userPassword});
            return ((string)(results[0]));
        }
    }

    /// <remarks/>
    internal interface IAuthenticationBroker : IDisposable
    {
        /// <remarks/>
        string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param, string userName, string userPassword);
    }

}
