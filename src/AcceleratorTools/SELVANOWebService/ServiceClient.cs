namespace SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService
{
    
    
    /// <summary>
    /// The proxy of the suite's web service. .NET reads no client configuration file, so the
    /// binding of each known endpoint configuration name is built here.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceClient : System.ServiceModel.ClientBase<SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.IService>, SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.IService
    {
        
        public ServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(ServiceClient.GetBindingForEndpoint(endpointConfigurationName), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(string endpointConfigurationName)
        {
            if ((endpointConfigurationName == "WSHttpBinding_IService"))
            {
                System.ServiceModel.WSHttpBinding result = new System.ServiceModel.WSHttpBinding(System.ServiceModel.SecurityMode.None);
                result.MaxBufferPoolSize = int.MaxValue;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfigurationName));
        }
        
        public string Authenticate(string username, string password)
        {
            return base.Channel.Authenticate(username, password);
        }
        
        public string GetAttributeAsString(string sessionId, string objectId, string attribute, string options)
        {
            return base.Channel.GetAttributeAsString(sessionId, objectId, attribute, options);
        }
        
        public SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.ResultSet QueryObjects(string sessionId, string query, string criteria, string sortBy, string attributes, string options)
        {
            return base.Channel.QueryObjects(sessionId, query, criteria, sortBy, attributes, options);
        }
        
        public string GetPortalUrl(string sessionId, string objectId, string view, string options)
        {
            return base.Channel.GetPortalUrl(sessionId, objectId, view, options);
        }
        
        public string CreateObject(string sessionId, string namespaceId, string typename, string name, string parentIds, string[][] attributes, string options)
        {
            return base.Channel.CreateObject(sessionId, namespaceId, typename, name, parentIds, attributes, options);
        }
        
        public void SetAttribute(string sessionId, string objectId, string attribute, string value, string options)
        {
            base.Channel.SetAttribute(sessionId, objectId, attribute, value, options);
        }
        
        public void SetAttributes(string sessionId, string objectIds, string[][] attributes, string options)
        {
            base.Channel.SetAttributes(sessionId, objectIds, attributes, options);
        }
        
        public SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.BinaryData GetBinaryData(string sessionId, string objectId, string attribute, string options)
        {
            return base.Channel.GetBinaryData(sessionId, objectId, attribute, options);
        }
        
        public SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.BinaryData GetGraph(string sessionId, string objectId, string options)
        {
            return base.Channel.GetGraph(sessionId, objectId, options);
        }
        
        public System.IO.Stream GetGraphAsStream(string sessionId, string objectId, string options)
        {
            return base.Channel.GetGraphAsStream(sessionId, objectId, options);
        }
        
        public void DeleteObject(string sessionId, string objectId, string options)
        {
            base.Channel.DeleteObject(sessionId, objectId, options);
        }
    }
}
