namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// An element that carries a value, such as one attribute of an object.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ValueElement", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public partial class ValueElement : SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.Element
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Value { get; set; }
    }
}
