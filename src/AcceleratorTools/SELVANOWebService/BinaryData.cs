namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Binary content, such as a file attribute or a graph, with its media type.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BinaryData", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public partial class BinaryData
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Content { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MimeType { get; set; }
    }
}
