namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// An element of a web service result: a name, its attributes and its child elements.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Element", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.ValueElement))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.ResultObject))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.ResultSet))]
    public partial class Element
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.ValueElement[] Attributes { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.Element[] ChildElements { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; set; }
    }
}
