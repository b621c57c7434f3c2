// Stands in for the wsdl-generated SSRS 2005 proxy (Microsoft.SqlServer.ReportingServices2005):
// the one called method, CreateReport, as a SOAP call to the service at Url, and the event argument
// types that the project's own wsdl delegate files name.
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Microsoft.SqlServer.ReportingServices2005
{
    [WebServiceBinding(Name = "ReportingServiceSoap", Namespace = ReportingService2005.Ns)]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        [SoapDocumentMethod(Ns + "/CreateReport", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Warnings")]
        public Warning[] CreateReport(string Report, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties)
        {
            object[] results = Invoke("CreateReport", new object[] { Report, Parent, Overwrite, Definition, Properties });
            return (Warning[])results[0];
        }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Warning
    {
        public string Code { get; set; }
        public string Severity { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string Message { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CompletedEventArgsBase : AsyncCompletedEventArgs
    {
        internal CompletedEventArgsBase(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public class CancelJobCompletedEventArgs : CompletedEventArgsBase { internal CancelJobCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class CreateBatchCompletedEventArgs : CompletedEventArgsBase { internal CreateBatchCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class CreateDataDrivenSubscriptionCompletedEventArgs : CompletedEventArgsBase { internal CreateDataDrivenSubscriptionCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class CreateModelCompletedEventArgs : CompletedEventArgsBase { internal CreateModelCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    /// <summary>
    /// Carries no Result, unlike the wsdl-generated class, which also takes the call's results
    /// array and hands back the returned Warning[] through Result.
    /// </summary>
    public class CreateReportCompletedEventArgs : CompletedEventArgsBase { internal CreateReportCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class CreateReportHistorySnapshotCompletedEventArgs : CompletedEventArgsBase { internal CreateReportHistorySnapshotCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class CreateScheduleCompletedEventArgs : CompletedEventArgsBase { internal CreateScheduleCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class CreateSubscriptionCompletedEventArgs : CompletedEventArgsBase { internal CreateSubscriptionCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class FindItemsCompletedEventArgs : CompletedEventArgsBase { internal FindItemsCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class GenerateModelCompletedEventArgs : CompletedEventArgsBase { internal GenerateModelCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
    public class GetCacheOptionsCompletedEventArgs : CompletedEventArgsBase { internal GetCacheOptionsCompletedEventArgs(Exception e, bool c, object s) : base(e, c, s) { } }
}
