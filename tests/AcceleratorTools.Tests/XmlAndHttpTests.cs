/*
 * Tests the expression engine's XML and HTTP functions by evaluating formula strings and feeding
 * results back in as named parameters. The XML tests parse a namespaced document against a schema,
 * then select elements and attributes by prefixed paths and check defaults, empty results and
 * error messages. The HTTP test serves one file from a local listener and answers 404 for every
 * other path, to check the fallback to a second URL and the null or empty results when nothing is
 * found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using SELVANO.SELVANOSuite.NCalc;
using Xunit;
using static AcceleratorTools.Tests.ExpressionEngineTests;

namespace AcceleratorTools.Tests
{
    public class XmlAndHttpTests
    {
        /// <summary>
        /// Each item needs a name attribute, and its price must be a decimal. Because
        /// elementFormDefault is qualified, the elements must sit in the urn:shop namespace.
        /// </summary>
        private const string Schema = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:shop' xmlns='urn:shop' elementFormDefault='qualified'>
  <xs:element name='shop'><xs:complexType><xs:sequence>
    <xs:element name='item' maxOccurs='unbounded'><xs:complexType>
      <xs:attribute name='name' type='xs:string' use='required'/>
      <xs:attribute name='price' type='xs:decimal'/>
    </xs:complexType></xs:element>
  </xs:sequence></xs:complexType></xs:element>
</xs:schema>";

        /// <summary>
        /// The pen item has a price and the ink item has none, so attribute lookups cover both the
        /// present and the missing case.
        /// </summary>
        private const string Shop = "<shop xmlns='urn:shop'><item name='pen' price='1.5'/><item name='ink'/></shop>";

        private static object Calc(string formula, Dictionary<string, object> parameters)
        {
            // Each evaluation calls NewContext again, so values carry between formulas only
            // through the parameters dictionary.
            return NewContext().getExpressionEngine().evaluateExpressionAsObject(formula, parameters);
        }

        [Fact]
        public void XmlDocumentAndSelections()
        {
            var parameters = new Dictionary<string, object> { { "xml", Shop }, { "xsd", Schema } };
            // The parsed document is stored back as doc so the later formulas can refer to it.
            parameters["doc"] = Calc("XmlDocument(xml, xsd)", parameters);
            Assert.IsType<XDocument>(parameters["doc"]);

            var pen = (XElement)Calc("SelectXmlElement(doc, '/s:shop/s:item', 's', 'urn:shop')", parameters);
            Assert.Equal("pen", pen.Attribute("name").Value);
            Assert.Equal(2, ((object[])Calc("SelectXmlElements(doc, 's:item', 's', 'urn:shop')", parameters)).Length);
            Assert.Equal("1.5", Calc("SelectXmlAttribute(doc, 's:item', 's', 'urn:shop', 'price')", parameters));
            // A path that matches nothing yields an empty string, not null.
            Assert.Equal("", Calc("SelectXmlAttribute(doc, 's:nothing', 's', 'urn:shop', 'price')", parameters));
            Assert.Equal(new[] { "pen", "ink" }, ((IEnumerable<object>)Calc("SelectXmlAttributes(doc, 's:item', 's', 'urn:shop', 'name')", parameters)).Select(Convert.ToString));
            // Index 1 returns the second item, ink, so ItemAt counts from zero.
            Assert.Equal("ink", Calc("XmlAttribute(ItemAt(SelectXmlElements(doc, 's:item', 's', 'urn:shop'), 1), 'name')", parameters));
            // Ink has no price, so the fourth argument '0' is returned as the default.
            Assert.Equal("0", Calc("XmlAttribute(ItemAt(SelectXmlElements(doc, 's:item', 's', 'urn:shop'), 1), 'price', '0')", parameters));
            // GetBaseException unwraps any wrapping exceptions to reach the message about the
            // empty prefix.
            Assert.StartsWith("Namespace prefix query was empty", Assert.ThrowsAny<Exception>(() => Calc("SelectXmlElement(doc, 'item', '', 'urn:shop')", parameters)).GetBaseException().Message);
        }

        [Fact]
        public void XmlDocumentReportsSchemaErrors()
        {
            // This item lacks the required name, and 'x' is not a decimal, so both attributes
            // should appear in the errors.
            var parameters = new Dictionary<string, object> { { "xml", "<shop xmlns='urn:shop'><item price='x'/></shop>" }, { "xsd", Schema } };
            string message = Assert.ThrowsAny<Exception>(() => Calc("XmlDocument(xml, xsd, 'shop.xml')", parameters)).GetBaseException().Message;
            Assert.StartsWith("Errors validating xml data in \"XmlDocument\" function. shop.xml Following errors were encountered:", message);
            Assert.Contains("'name'", message);
            Assert.Contains("'price'", message);

            // The schema element is never closed, so reading the schema fails before any
            // validation happens.
            parameters["xsd"] = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>";
            Assert.StartsWith("XML Schema reading failed in XmlDocument function. shop.xsd",
                Assert.ThrowsAny<Exception>(() => Calc("XmlDocument(xml, xsd, 'shop.xsd')", parameters)).InnerException.Message);
        }

        [Fact]
        public void HttpFilesFallBackToTheAlternateUrlOn404()
        {
            string root = "http://127.0.0.1:" + WebServiceFixture.FreePort() + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(root);
                listener.Start();
                // The loop serves requests until Stop makes GetContext throw, which ends the task.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext request;
                        try { request = listener.GetContext(); } catch (Exception) { return; }
                        if (request.Request.Url.AbsolutePath == "/file.txt")
                        {
                            byte[] body = Encoding.UTF8.GetBytes("hello");
                            request.Response.ContentType = "text/plain";
                            request.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else request.Response.StatusCode = 404;
                        // Closing the response sends it, which lets the client's request complete.
                        request.Response.Close();
                    }
                });
                var parameters = new Dictionary<string, object> { { "missing", root + "missing" }, { "file", root + "file.txt" } };

                Assert.Equal("hello", Encoding.UTF8.GetString((byte[])Calc("HttpFileData(file)", parameters)));
                // The first URL returns 404, so the data comes from the second URL.
                Assert.Equal("hello", Encoding.UTF8.GetString((byte[])Calc("HttpFileData(missing, file)", parameters)));
                Assert.Null(Calc("HttpFileData(missing)", parameters));
                Assert.Equal("text/plain", Calc("HttpFileMediaType(missing, file)", parameters));
                Assert.Equal("", Calc("HttpFileMediaType(missing)", parameters));
                listener.Stop();
            }
        }
    }
}
