/*
 * Collects one attribute from every element that an XPath query selects in an XDocument or
 * XElement, returning the values as a string array. The query is resolved with a single namespace
 * prefix mapping built from the arguments. A null input gives null, and any other wrong argument
 * throws an exception naming the function.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class selectxmlattributes : CustomFunctionBase
    {

        public selectxmlattributes(FunctionArgs args, IContextManager context)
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
                throw new Exception("Type of first parameter is wrong in \"SelectXmlAttributes\" function");
            }
            if (xml == null) throw new Exception("XML document or element was empty in \"SelectXmlAttributes\" function");

            string xpath = (string)parameters[1];
            if (string.IsNullOrEmpty(xpath)) throw new Exception("XPath query was empty in \"SelectXmlAttributes\" function");
            string namespacePrefix = (string)parameters[2];
            // All four string arguments must be non-empty, so a prefix and URI must be given even
            // for queries that use no namespace.
            if (string.IsNullOrEmpty(namespacePrefix)) throw new Exception("Namespace prefix query was empty in \"SelectXmlAttributes\" function");
            string namespaceURI = (string)parameters[3];
            if (string.IsNullOrEmpty(namespaceURI)) throw new Exception("Namespace URI query was empty in \"SelectXmlAttributes\" function");
            string attributeName = (string)parameters[4];
            if (string.IsNullOrEmpty(attributeName)) throw new Exception("Attribute name was empty in \"SelectXmlAttributes\" function");


            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace(namespacePrefix, namespaceURI);

            // All matches are taken in document order; when nothing matches, the result is an
            // empty array rather than null.
            XElement[] elements = xml.XPathSelectElements(xpath, nsmgr).ToArray();
            List<string> values = new List<string>();
            for (int i = 0; i < elements.Length; i++)
            {
                XAttribute att = elements[i].Attribute(attributeName);
                // An element without the attribute contributes an empty string, so the array holds
                // exactly one entry per matched element and positions stay aligned with the
                // matches.
                values.Add(att == null ? @"" : att.Value);
            }
            return values.ToArray();
        }
    }
}
