namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Represents the type of SELVANO Web Service license.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Constant.FeatureLicense", Namespace="http://schemas.datacontract.org/2004/07/Selvano.WebServices.BaseInterface")]
    public enum ConstantFeatureLicense
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfMO = 9,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PPT_Export = 11,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Workflow = 15,
    }
}
