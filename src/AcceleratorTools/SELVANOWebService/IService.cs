namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    
    
    /// <summary>
    /// The service contract of the suite's web service, as far as WebServiceClient calls it. Every
    /// operation but Authenticate takes the session id first.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SELVANOWebService.IService")]
    public interface IService
    {        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Authenticate", ReplyAction="http://tempuri.org/IService/AuthenticateResponse")]
        string Authenticate(string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetAttributeAsString", ReplyAction="http://tempuri.org/IService/GetAttributeAsStringResponse")]
        string GetAttributeAsString(string sessionId, string objectId, string attribute, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/QueryObjects", ReplyAction="http://tempuri.org/IService/QueryObjectsResponse")]
        SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.ResultSet QueryObjects(string sessionId, string query, string criteria, string sortBy, string attributes, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetPortalUrl", ReplyAction="http://tempuri.org/IService/GetPortalUrlResponse")]
        string GetPortalUrl(string sessionId, string objectId, string view, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CreateObject", ReplyAction="http://tempuri.org/IService/CreateObjectResponse")]
        string CreateObject(string sessionId, string namespaceId, string typename, string name, string parentIds, string[][] attributes, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SetAttribute", ReplyAction="http://tempuri.org/IService/SetAttributeResponse")]
        void SetAttribute(string sessionId, string objectId, string attribute, string value, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SetAttributes", ReplyAction="http://tempuri.org/IService/SetAttributesResponse")]
        void SetAttributes(string sessionId, string objectIds, string[][] attributes, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetBinaryData", ReplyAction="http://tempuri.org/IService/GetBinaryDataResponse")]
        SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.BinaryData GetBinaryData(string sessionId, string objectId, string attribute, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetGraph", ReplyAction="http://tempuri.org/IService/GetGraphResponse")]
        SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.BinaryData GetGraph(string sessionId, string objectId, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetGraphAsStream", ReplyAction="http://tempuri.org/IService/GetGraphAsStreamResponse")]
        System.IO.Stream GetGraphAsStream(string sessionId, string objectId, string options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/DeleteObject", ReplyAction="http://tempuri.org/IService/DeleteObjectResponse")]
        void DeleteObject(string sessionId, string objectId, string options);
    }
}
