namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AccessLevel", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public enum AccessLevel
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ModelAdministrator = -3,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ModelUser = -2,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = -1,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        View = 0,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Update = 1,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 2,
    }
}
