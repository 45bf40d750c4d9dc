/*
 * Implements an expression function that runs an XPath query against an XDocument or XElement and
 * returns every matching XElement as an array. It takes the same four arguments and makes the same
 * checks as the single-element lookup: a null input returns null, while a wrong type or an empty
 * query, prefix or URI throws. The prefix is bound to the URI in a fresh namespace manager before
 * the query runs.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Search data from xml data by XPath
/// 
/// Example 1: XPathSelectElements($xmlDocument, "/ConfigurationData/Applications/Application[@AcceleratorPanel=\"$this.AdapterPanelName\"]", "q", "http://www.selvano.com/NCalcExpressionLanguage") == null ? 0 : 1
/// Example 2: $configurationFileXml.XPathSelectElements("/ConfigurationData/Applications/Application[@AcceleratorPanel=\"$this.AdapterPanelName\"]", "q", "http://www.selvano.com/NCalcExpressionLanguage") == null ? 0 : 1
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    public class selectxmlelements : CustomFunctionBase
    {
        public selectxmlelements(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 4, new string[] { "object", "string", "string", "string" })
        {
        }

        public override object evaluate()
        {
            XElement elementSearch = null;
            if (parameters[0] == null)
            {
                return null;
            }
            else
            {
                // Matching on the lowercased type name accepts only XDocument and XElement.
                if (parameters[0].GetType().Name.ToLower() == "xdocument")
                {
                    // The search starts at the root element; a document with no root throws just
                    // below.
                    elementSearch = ((XDocument)parameters[0]).Root;
                }
                else if (parameters[0].GetType().Name.ToLower() == "xelement")
                {
                    elementSearch = (XElement)parameters[0];
                }
                else
                {
                    throw new Exception("Type of first parameter is wrong in \"XPathSelectElements\" function");
                }

                if (elementSearch == null) throw new Exception("XML document or element was empty in \"XPathSelectElements\" function");

                string query = (string)parameters[1];
                if (string.IsNullOrEmpty(query)) throw new Exception("XPath query was empty in \"XPathSelectElements\" function");

                string namespacePrefix = (string)parameters[2];
                if (string.IsNullOrEmpty(namespacePrefix)) throw new Exception("Namespace prefix query was empty in \"XPathSelectElements\" function");

                // A non-empty URI is required even for queries that use no prefix.
                string namespaceUri = (string)parameters[3];
                if (string.IsNullOrEmpty(namespaceUri)) throw new Exception("Namespace URI query was empty in \"XPathSelectElements\" function");

                XmlNamespaceManager nameSpace = new XmlNamespaceManager(new NameTable());
                nameSpace.AddNamespace(namespacePrefix, namespaceUri);

                // ToArray runs the query immediately. No match gives an empty array rather than
                // null, unlike the null returned for a null first argument.
                return elementSearch.XPathSelectElements(query, nameSpace).ToArray();
            }
        }
    }
}
