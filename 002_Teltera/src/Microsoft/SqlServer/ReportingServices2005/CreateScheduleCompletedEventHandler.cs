namespace Microsoft.SqlServer.ReportingServices2005 {
    using System.Web.Services;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void CreateScheduleCompletedEventHandler(object sender, CreateScheduleCompletedEventArgs e);
}
