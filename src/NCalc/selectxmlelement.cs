/*
 * Implements an expression function that runs an XPath query against an XDocument or XElement
 * argument and returns the first matching XElement, or null when nothing matches. The query, a
 * namespace prefix and a namespace URI are all required, and the prefix is bound to the URI so
 * that the query can use it. A null first argument returns null before any other check is made.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Gets xml element with xpath (could be value from attribute also like given in exmple 3)
/// 
/// Example 1: XMLElement("/QPResult/Server/VersionInfo", "q", "http://www.selvano.com/qprs")
/// Example 2: XMLElement(xmlElement, "/QPResult/Server/VersionInfo", "q", "http://www.selvano.com/qprs")
/// Example 3: XMLElement("/QPResult/Server/VersionInfo/@Revision", "q", "http://www.selvano.com/qprs")
/// Example 4: XMLElement($subSearchElement, "scenario/simulations/simulation[@datasetId='" + $datasetId + "']", "s", "")
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    public class selectxmlelement : CustomFunctionBase
    {
        public selectxmlelement(global::NCalc.FunctionArgs args, IContextManager context) :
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
                // The type is recognised by its lowercased simple name, and any other object
                // throws.
                if (parameters[0].GetType().Name.ToLower() == "xdocument")
                {
                    // A document is searched from its root element; a document without a root
                    // fails the check below.
                    elementSearch = ((XDocument)parameters[0]).Root;
                }
                else if (parameters[0].GetType().Name.ToLower() == "xelement")
                {
                    elementSearch = (XElement)parameters[0];
                }
                else
                {
                    throw new Exception("Type of first parameter is wrong in \"SelectXmlElement\" function");
                }

                if (elementSearch == null) throw new Exception("XML document or element was empty in \"SelectXmlElement\" function");

                string query = (string)parameters[1];
                if (string.IsNullOrEmpty(query)) throw new Exception("XPath query was empty in \"SelectXmlElement\" function");

                string namespacePrefix = (string)parameters[2];
                // Both the prefix and the URI must be non-empty, even when the query uses no
                // prefix.
                if (string.IsNullOrEmpty(namespacePrefix)) throw new Exception("Namespace prefix query was empty in \"SelectXmlElement\" function");
                
                string namespaceUri = (string)parameters[3];
                if (string.IsNullOrEmpty(namespaceUri)) throw new Exception("Namespace URI query was empty in \"SelectXmlElement\" function");

                // A fresh name table and namespace manager are made on each call, holding only
                // this one prefix mapping.
                XmlNamespaceManager nameSpace = new XmlNamespaceManager(new NameTable());
                nameSpace.AddNamespace(namespacePrefix, namespaceUri);

                // XPathSelectElement returns the first element the query selects, or null if none.
                return elementSearch.XPathSelectElement(query, nameSpace);
            }
        }
    }
}
