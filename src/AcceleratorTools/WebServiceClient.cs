/*
 * Wraps a generated WCF service client behind IWebServiceClient and adds lazy login, argument
 * normalizing, error wrapping and logging. The constructor only stores settings. The first
 * operation called, including getWebServiceSessionId, runs authenticate, which builds the channel
 * with the chosen security mode and, in password mode, may log in to get a session id. Each
 * operation then passes some of its string arguments through
 * ExpressionEngine.replaceQuotationMarks and calls the service with the stored session id. Any
 * failure is rethrown as an Exception that lists the arguments. A successful call writes a verbose
 * log line through the context's logger, with the session id masked. Dispose closes the channel
 * and aborts it if closing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;
using System.Linq.Expressions;
using SELVANO.SELVANOSuite.NCalc;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    public class WebServiceClient : IWebServiceClient
    {
        /// <summary>
        /// Stays null until authenticate succeeds. Every public operation tests it to decide
        /// whether to authenticate before calling the service.
        /// </summary>
        private SELVANOWebService.ServiceClient webServiceClient;
        /// <summary>
        /// Sent as the first argument of every service call. It is either given to the constructor
        /// or set by Authenticate in password mode. In windows mode it stays exactly as passed,
        /// possibly null.
        /// </summary>
        private string webServiceSessionId = null;
        private IContextManager context;
        private WCFSecurityMode wcfSecurityMode;
        private SELVANOAuthenticationMode SELVANOAuthenticationMode;
        private string webServiceAddress;
        /// <summary>
        /// The username and password are read only by the Authenticate call in password mode.
        /// </summary>
        private string username;
        private string password;
        /// <summary>
        /// The endpoint configuration name, used with webServiceAddress to construct the generated
        /// client.
        /// </summary>
        private string webServiceEndpointName;


        /// <summary>
        /// Only stores its arguments. Nothing is sent over the network until the first operation
        /// triggers authenticate.
        /// </summary>
        public WebServiceClient(IContextManager context, WCFSecurityMode wcfSecurityMode, SELVANOAuthenticationMode SELVANOAuthenticationMode, string webServiceSessionId, string webServiceAddress, string username, string password, string webServiceEndpointName)
        {
            this.context = context;
            this.wcfSecurityMode = wcfSecurityMode;
            this.SELVANOAuthenticationMode = SELVANOAuthenticationMode;
            this.webServiceSessionId = webServiceSessionId;
            this.webServiceAddress = webServiceAddress;
            this.username = username;
            this.password = password;
            this.webServiceEndpointName = webServiceEndpointName;
        }

        /// <summary>
        /// Builds the WCF client and obtains a session. Runs while webServiceClient is still null:
        /// the client is kept only once authentication has passed, so a failed call tries again.
        /// The order matters: the binding's security mode is set before the Authenticate call,
        /// which is the first message sent on it.
        /// </summary>
        private void authenticate()
        {
            // Both settings are checked before any client is built, so a missing value fails at
            // once and leaves the field null.
            if (String.IsNullOrEmpty(webServiceEndpointName)) throw new Exception("Configured SELVANO Web Service endpoint name is empty");
            if (String.IsNullOrEmpty(webServiceAddress)) throw new Exception("Configured SELVANO Web Service address is empty");
            // The casts below assume the endpoint's binding is a WSHttpBinding. Any other binding
            // type makes them throw InvalidCastException.
            SELVANOWebService.ServiceClient webServiceClient = new SELVANOWebService.ServiceClient(this.webServiceEndpointName, this.webServiceAddress);
            // notconfigured matches none of these branches, so the security mode from the endpoint
            // configuration is left as it is.
            if (wcfSecurityMode==WCFSecurityMode.none)
            {
                ((WSHttpBinding)webServiceClient.Endpoint.Binding).Security.Mode = SecurityMode.None;
            }
            else if (wcfSecurityMode==WCFSecurityMode.message)
            {
                ((WSHttpBinding)webServiceClient.Endpoint.Binding).Security.Mode = SecurityMode.Message;
            }
            else if (wcfSecurityMode == WCFSecurityMode.transport)
            {
                ((WSHttpBinding)webServiceClient.Endpoint.Binding).Security.Mode = SecurityMode.Transport;
            }
            else if (wcfSecurityMode == WCFSecurityMode.transportwithmessagecredential)
            {
                ((WSHttpBinding)webServiceClient.Endpoint.Binding).Security.Mode = SecurityMode.TransportWithMessageCredential;
            }
            
            // Authenticate is called only in password mode when no session id was supplied. A
            // session id passed in password mode is reused without logging in. Windows mode
            // matches neither branch and keeps whatever id was given.
            if (SELVANOAuthenticationMode == SELVANOAuthenticationMode.password && String.IsNullOrEmpty(webServiceSessionId))
            {
                try
                {
                    webServiceSessionId = webServiceClient.Authenticate( username, password );
                }
                catch( Exception ex )
                {
                    // The wrapped message names the username and the address but not the password.
                    // The service's exception is kept as the inner exception.
                    throw new Exception( "Error in Web Service's Authenticate method\r\nUsername: "+username+"\r\nAddress: "+webServiceAddress, ex );
                }
            }
            else if (SELVANOAuthenticationMode == SELVANOAuthenticationMode.passedsession)
            {
                // passedsession mode cannot log in by itself, so it needs a non-empty session id
                // from the constructor.
                if (String.IsNullOrEmpty(webServiceSessionId)) throw new Exception("SELVANO Web service's session id is not passed as a parameter.");
            }
            this.webServiceClient = webServiceClient;
        }

        /// <summary>
        /// Close can throw when the channel is faulted; the channel is then aborted and the
        /// exception ignored, so that disposal never fails.
        /// </summary>
        public void Dispose()
        {
            // If no operation ever ran, no channel exists and Dispose does nothing.
            if (webServiceClient != null)
            {
                try
                {
                    webServiceClient.Close();
                }
                catch (Exception)
                {
                    webServiceClient.Abort();
                }
            }
        }

        /// <summary>
        /// Log lines show *** in place of the real session id, or an empty string when there is
        /// none, so the id itself never reaches the log.
        /// </summary>
        private string maskedSessionId()
        {
            return String.IsNullOrEmpty(webServiceSessionId) ? "" : "***";
        }


        /// <summary>
        /// Static string that can be used in XML dates.
        /// </summary>
        public static string XML_DATEFORMAT = "yyyy-MM-ddTHH:mm:ss.fffzzz";


        /// <summary>
        /// Only attribute and options are normalized here. objectId goes to the service unchanged.
        /// </summary>
        public string getAttributeAsString(string objectId, string attribute, string options)
        {
            attribute = ExpressionEngine.replaceQuotationMarks(attribute);
            options = ExpressionEngine.replaceQuotationMarks(options);
            // On the first call this builds the channel and session. Later calls reuse them.
            if (webServiceClient == null) this.authenticate();
            string returnValue;
            try
            {
                returnValue = webServiceClient.GetAttributeAsString(webServiceSessionId, objectId, attribute, options);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in Web Service's GetAttributeAsString with parameters: objectid=\"" + objectId + "\", attribute=\"" + attribute + "\", options=\"" + options + "\"", ex);
            }
            // A null result from the service becomes an empty string, so neither the caller nor
            // the log line ever sees null.
            if (returnValue == null) returnValue = "";
            // Logging happens only after a successful call, because the failure path throws before
            // it is reached.
            context.getLogger().writeLog("Web Service GetAttributeAsString: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectId + "\", attribute=\"" + attribute + "\", options=\"" + options + "\", returnvalue=\"" + returnValue + "\"", LogLevel.verbose);

            return returnValue;

        }



        /// <summary>
        /// All five string arguments are normalized before the query is sent.
        /// </summary>
        public SELVANOWebService.ResultSet queryObjects(string query, string criteria, string sortBy, string attributes, string options)
        {
            query = ExpressionEngine.replaceQuotationMarks(query);
            criteria = ExpressionEngine.replaceQuotationMarks(criteria);
            sortBy = ExpressionEngine.replaceQuotationMarks(sortBy);
            attributes = ExpressionEngine.replaceQuotationMarks(attributes);
            options = ExpressionEngine.replaceQuotationMarks(options);
            if (webServiceClient == null) this.authenticate();
            SELVANOWebService.ResultSet resultSet;
            try
            {
                resultSet = webServiceClient.QueryObjects(this.webServiceSessionId, query, criteria, sortBy, attributes, options);
            }
            catch (Exception ex)
            {
                // Unlike the other operations, this error message also includes the service
                // address.
                throw new Exception("Error in Web Service's QueryObjects with parameters: query=\"" + query + "\", criteria=\"" + criteria + "\", sortBy=\"" + sortBy + "\", attributes=\"" + attributes + "\", options=\"" + options + "\"\r\nAddress: " + webServiceAddress, ex );
            }

            // The whole result set is flattened into the message before writeLog is called. That
            // string is built on every query, whatever level the logger keeps.
            context.getLogger().writeLog("Web Service QueryObjects: sessionid=\"" + maskedSessionId() + "\", query=\"" + query + "\", criteria=\"" + criteria + "\", sortBy=\"" + sortBy + "\", attributes=\"" + attributes + "\", options=\"" + options + "\", returnvalue=\"" + showQueryObjectsResultAsString(resultSet) + "\"", LogLevel.verbose);

            return resultSet;
        }

        /// <summary>
        /// Flattens a result set into one log-friendly line. For example, object 1 with Name "A"
        /// and Note "x\r\ny", followed by object 2 with no values, gives 1(Name="A",
        /// Note="x&lt;linebreak&gt;y")|2().
        /// </summary>
        private static string showQueryObjectsResultAsString(SELVANOWebService.ResultSet resultSet)
        {
            List<String> result = new List<String>();
            // A result with no objects, whether the array is null or empty, renders as an empty
            // string.
            if (resultSet.ChildElements == null || resultSet.ChildElements.Length == 0) return "";
            foreach (SELVANOWebService.ResultObject resultObject in resultSet.ChildElements)
            {
                List<String> attributeAndValues = new List<string>();
                if (resultObject.ChildElements != null && resultObject.ChildElements.Length > 0)
                {
                    foreach (SELVANOWebService.ValueElement valueElement in resultObject.ChildElements)
                    {
                        String returnValue = valueElement.Value;
                        // A null value is shown as empty quotes so the string concatenation never
                        // fails.
                        if (returnValue == null) returnValue = "";
                        // CRLF is replaced so each result stays on one log line. Quotes and other
                        // characters inside values are not escaped.
                        attributeAndValues.Add(valueElement.Name + "=\"" + returnValue.Replace("\r\n", "<linebreak>") + "\"");
                    }
                }
                // An object without values still appears, as its id followed by empty parentheses.
                result.Add(resultObject.Id + "(" + String.Join(", ", attributeAndValues) + ")");
            }
            return String.Join("|", result);
        }


        /// <summary>
        /// view and options are normalized, objectId is not. Unlike getAttributeAsString, a null
        /// URL from the service is returned and logged as null.
        /// </summary>
        public string getPortalUrl(string objectId, string view, string options)
        {
            view = ExpressionEngine.replaceQuotationMarks(view);
            options = ExpressionEngine.replaceQuotationMarks(options);
            if (webServiceClient == null) this.authenticate();
            string returnValue = null;
            try
            {
                returnValue = webServiceClient.GetPortalUrl(this.webServiceSessionId, objectId, view, options);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in Web Service's GetPortalUrl with parameters: objectid=\"" + objectId + "\", view=\"" + view + "\", options=\"" + options + "\"", ex);
            }

            context.getLogger().writeLog("Web Service GetPortalUrl: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectId + "\", view=\"" + view + "\", options=\"" + options + "\" returnvalue=\"" + returnValue + "\"", LogLevel.verbose);

            return returnValue;
        }





        /// <summary>
        /// Only name and options are normalized. namespaceId, typename, parentIds and the
        /// attributes array are sent exactly as given.
        /// </summary>
        public string createObject(string namespaceId, string typename, string name, string parentIds, string[][] attributes, string options)
        {
            
                name = ExpressionEngine.replaceQuotationMarks(name);
                options = ExpressionEngine.replaceQuotationMarks(options);
                if (webServiceClient == null) this.authenticate();
                string returnValue = null;
                try
                {
                returnValue = webServiceClient.CreateObject(this.webServiceSessionId, namespaceId, typename, name, parentIds, attributes, options);
            }
                catch (Exception ex)
                {
                    throw new Exception("Error in Web Service's CreateObject with parameters: namespaceid=\"" + namespaceId + "\", typename=\"" + typename + "\", name=\"" + name + "\", parentIds=\"" + parentIds + "\", options=\"" + options + "\"", ex);
                }

                // Neither the attributes array nor the id returned by the service appears in this
                // log line.
                context.getLogger().writeLog("Web Service CreateObject: sessionid=\"" + maskedSessionId() + "\", namespaceid=\"" + namespaceId + "\", typename=\"" + typename + "\", name=\"" + name + "\", parentIds=\"" + parentIds + "\", options=\"" + options + "\"", LogLevel.verbose);
                return returnValue;

        }
        /// <summary>
        /// Only options is normalized. Unlike getAttributeAsString, the attribute name and the
        /// value are sent verbatim.
        /// </summary>
        public void setAttribute(string objectId, string attribute, string value, string options)
        {            
                options = ExpressionEngine.replaceQuotationMarks(options);
                if (webServiceClient == null) this.authenticate();
                try
                {
                    webServiceClient.SetAttribute(this.webServiceSessionId, objectId, attribute, value, options);

            }
                catch (Exception ex)
                {
                    throw new Exception("Error in Web Service's SetAttribute with parameters: objectid=\"" + objectId + "\", attribute=\"" + attribute + "\", value=\"" + value + "\", options=\"" + options + "\"", ex);
                }
                // The log line includes the written value in full.
                context.getLogger().writeLog("Web Service SetAttribute: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectId + "\", attribute=\"" + attribute + "\", value=\"" + value + "\", options=\"" + options + "\"", LogLevel.verbose);
                return;
        }
        /// <summary>
        /// objectIds is a single string passed through unchanged. Only options is normalized.
        /// </summary>
        public void setAttributes(string objectIds, string[][] attributes, string options)
        {
            options = ExpressionEngine.replaceQuotationMarks(options);
            if (webServiceClient == null) this.authenticate();
            try
            {
                webServiceClient.SetAttributes(this.webServiceSessionId, objectIds, attributes, options);

            }
            catch (Exception ex)
            {
                throw new Exception("Error in Web Service's SetAttribute with parameters: objectid=\"" + objectIds + "\", options=\"" + options + "\"", ex);
            }
            // The attributes array is not written to the log, so this line shows only which
            // objects were targeted.
            context.getLogger().writeLog("Web Service SetAttribute: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectIds+ "\", options=\"" + options + "\"", LogLevel.verbose);
            return;
        }

        /// <summary>
        /// Only options is normalized. The BinaryData object is returned as the service produced
        /// it.
        /// </summary>
        public SELVANOWebService.BinaryData getBinaryData(string objectId, string attribute, string options)
        {            
                options = ExpressionEngine.replaceQuotationMarks(options);
                if (webServiceClient == null) this.authenticate();
                SELVANOWebService.BinaryData returnValue;
                try
                {
                returnValue = webServiceClient.GetBinaryData(this.webServiceSessionId, objectId, attribute, options);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error in Web Service's GetBinaryData with parameters: objectid=\"" + objectId + "\", attribute=\"" + attribute + "\", options=\"" + options + "\"", ex);
                }

                context.getLogger().writeLog("Web Service GetBinaryData: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectId + "\", attribute=\"" + attribute + "\", options=\"" + options + "\"", LogLevel.verbose);

                return returnValue;
            
        }

        /// <summary>
        /// Returns the graph as a BinaryData result. getGraphAsStream sends the same arguments but
        /// returns a Stream.
        /// </summary>
        public SELVANOWebService.BinaryData getGraph(string objectId, string options)
        {
            
                options = ExpressionEngine.replaceQuotationMarks(options);
                if (webServiceClient == null) this.authenticate();
                SELVANOWebService.BinaryData returnValue;
                try
                {
                    returnValue = webServiceClient.GetGraph(this.webServiceSessionId, objectId, options);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error in Web Service's GetGraph with parameters: objectid=\"" + objectId + "\", options=\"" + options + "\"", ex);
                }

                context.getLogger().writeLog("Web Service GetGraph: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectId + "\", options=\"" + options + "\"", LogLevel.verbose);

                return returnValue;
          
        }
        /// <summary>
        /// The Stream is handed to the caller unread. The log line is written after the service
        /// call returns and before the caller consumes the stream.
        /// </summary>
        public Stream getGraphAsStream(string objectId, string options)
        {

            options = ExpressionEngine.replaceQuotationMarks(options);
            if (webServiceClient == null) this.authenticate();
            Stream returnValue;
            try
            {
                returnValue = webServiceClient.GetGraphAsStream(this.webServiceSessionId, objectId, options);
            }
            catch (Exception ex)
            {
                // The error text and the log text below use the name GetGraph, so entries from
                // this method read the same as those from getGraph.
                throw new Exception("Error in Web Service's GetGraph with parameters: objectid=\"" + objectId + "\", options=\"" + options + "\"", ex);
            }

            context.getLogger().writeLog("Web Service GetGraph: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectId + "\", options=\"" + options + "\"", LogLevel.verbose);

            return returnValue;

        }


        /// <summary>
        /// Only options is normalized before the delete is sent. The log line is written only once
        /// the service call has returned without error.
        /// </summary>
        public void deleteObject(String objectId, String options)
        {            
                options = ExpressionEngine.replaceQuotationMarks(options);
                if (webServiceClient == null) this.authenticate();
                try
                {
                    webServiceClient.DeleteObject(this.webServiceSessionId, objectId, options);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error in Web Service's DeleteObject with parameters: objectid=\"" + objectId + "\", options=\"" + options + "\"", ex);
                }

                context.getLogger().writeLog("Web Service DeleteObject: sessionid=\"" + maskedSessionId() + "\", objectid=\"" + objectId + "\", options=\"" + options + "\"", LogLevel.verbose);

                return;
            
        }

        /// <summary>
        /// Forces authentication, so in password mode a session id exists before it is returned. In
        /// windows mode the result is whatever the constructor received, possibly null or empty.
        /// </summary>
        public string getWebServiceSessionId()
        {
            if (webServiceClient == null) this.authenticate();
            return webServiceSessionId;
        }
    }
}
