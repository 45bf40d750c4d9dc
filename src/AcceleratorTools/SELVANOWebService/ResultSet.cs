namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// The objects that a query returned, as child elements.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResultSet", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public partial class ResultSet : SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.Element
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalResultsReturned { get; set; }
    }
}
