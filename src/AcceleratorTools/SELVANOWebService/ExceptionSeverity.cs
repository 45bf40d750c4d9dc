namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Severity of the exception.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExceptionSeverity", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public enum ExceptionSeverity
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FatalError = 0,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 1,
    }
}
