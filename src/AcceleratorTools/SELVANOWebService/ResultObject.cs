namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// One object of a result set; its child elements are the requested attributes.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResultObject", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public partial class ResultObject : SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.Element
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id { get; set; }
    }
}
