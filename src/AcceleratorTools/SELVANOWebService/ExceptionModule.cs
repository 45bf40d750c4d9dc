namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExceptionModule", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public enum ExceptionModule
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WsCore = 0,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WasCoreDll = 1,
    }
}
