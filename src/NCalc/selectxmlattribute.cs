/*
 * Reads one attribute from the first element that an XPath query selects in an XDocument or
 * XElement. The query is resolved with a single namespace prefix mapping built from the arguments.
 * A null input gives null, and a missing element or attribute gives an empty string. Any other
 * wrong argument throws an exception naming the function.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class selectxmlattribute : CustomFunctionBase
    {

        public selectxmlattribute(FunctionArgs args, IContextManager context)
            : base(args, context, 5, new string[] { "object", "string", "string", "string", "string" })
        { }

        public override object evaluate()
        {
            XElement xml = null;
            if (parameters[0] == null)
            {
                return null;
            }
            else if (parameters[0].GetType().Name.ToLower() == "xdocument")
            {
                // The input type is matched by its simple type name, ignoring case, and a document
                // is searched from its root element.
                xml = ((XDocument)parameters[0]).Root;
            }
            else if (parameters[0].GetType().Name.ToLower() == "xelement")
            {
                xml = (XElement)parameters[0];
            }
            else
            {
                throw new Exception("Type of first parameter is wrong in \"SelectXmlAttribute\" function");
            }
            // A document without a root element ends up here.
            if (xml == null) throw new Exception("XML document or element was empty in \"SelectXmlAttribute\" function");

            string xpath = (string)parameters[1];
            if (string.IsNullOrEmpty(xpath)) throw new Exception("XPath query was empty in \"SelectXmlAttribute\" function");
            string namespacePrefix = (string)parameters[2];
            // All four string arguments must be non-empty, so a prefix and URI must be given even
            // for queries that use no namespace.
            if (string.IsNullOrEmpty(namespacePrefix)) throw new Exception("Namespace prefix query was empty in \"SelectXmlAttribute\" function");
            string namespaceURI = (string)parameters[3];
            if (string.IsNullOrEmpty(namespaceURI)) throw new Exception("Namespace URI query was empty in \"SelectXmlAttribute\" function");
            string attributeName = (string)parameters[4];
            if (string.IsNullOrEmpty(attributeName)) throw new Exception("Attribute name was empty in \"SelectXmlAttribute\" function");


            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
            // Elements in a namespace are matched only when the XPath writes them with this
            // prefix.
            nsmgr.AddNamespace(namespacePrefix, namespaceURI);

            // XPathSelectElement returns the first matching element in document order, or null
            // when nothing matches.
            XElement xElement = xml.XPathSelectElement(xpath, nsmgr);
            if (xElement == null) return "";

            XAttribute att = xElement.Attribute(attributeName);
            if (att == null) return "";

            return att.Value;
        }
    }
}
