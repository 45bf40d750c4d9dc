using System;
using System.IO;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Interface for SELVANO Web Service client use.
    /// 
    /// This interface only exposes a subset of the operations provided by SELVANO Web Service.
    /// If additional operations provided by SELVANO Web Service are needed, the interface and its
    /// implementation class must be extended.
    /// </summary>
    public interface IWebServiceClient : IDisposable
    {
        /// <summary>
        /// Each options argument is passed through the expression engine's quotation mark
        /// replacement before it is sent.
        /// </summary>
        string getAttributeAsString(string objectId, string attribute, string options);
        /// <summary>
        /// The result set can hold null child arrays, so readers must check for them, as the
        /// logging helper does.
        /// </summary>
        SELVANOWebService.ResultSet queryObjects(string query, string criteria, string sortBy, string attributes, string options);
        string getPortalUrl(string objectId, string view, string options);
        string createObject(string namespaceId, string typename, string name, string parentIds, string[][] attributes, string options);
        void setAttribute(string objectId, string attribute, string value, string options);
        void setAttributes(string objectIds, string[][] attributes, string options);
        /// <summary>
        /// The parameter is named objectIds here, but the implementation sends it as a single
        /// objectId string.
        /// </summary>
        SELVANOWebService.BinaryData getGraph(string objectIds, string options);
        Stream getGraphAsStream( string objectIds, string options );
        SELVANOWebService.BinaryData getBinaryData(string objectId, string attribute, string options);
        void deleteObject( string objectId, string options );
        /// <summary>
        /// Triggers authentication when no client exists yet, and returns the session id shared by
        /// all calls.
        /// </summary>
        string getWebServiceSessionId();
    }
}
