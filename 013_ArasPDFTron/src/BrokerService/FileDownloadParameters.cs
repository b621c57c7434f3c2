// The broker's parameters: one class in the global namespace, shared by this client proxy and the
// AuthenticationBroker service of part 023 (which names it global::FileDownloadParameters).
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker")]
public partial class FileDownloadParameters {
    
    private string fileIdField;
    
    private string dbNameField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string fileId {
        get {
            return this.fileIdField;
        }
        set {
            this.fileIdField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string dbName {
        get {
            return this.dbNameField;
        }
        set {
            this.dbNameField = value;
        }
    }
}
