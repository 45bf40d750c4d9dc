/*
 * Runs the web-service functions of the expression language against a local SOAP server. A class
 * fixture starts the server once on a free loopback port and disposes it after the last test. Each
 * test builds a context whose settings carry the server address and sign-in data; SignedIn adds
 * password sign-in and png as the default image format. Settings given later in the same call
 * override earlier ones, because NewContext keeps the last value per key. One server instance is
 * shared by all tests in the class, covering sign-in modes, error wrapping, attribute reads,
 * queries and aggregates, sub-attributes, diagram paths, measure values, searches, graphs and
 * files, portal links, and writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.NCalc;
using Xunit;
using static AcceleratorTools.Tests.ExpressionEngineTests;

namespace AcceleratorTools.Tests
{
    /// <summary>
    /// The web service stand-in of stubs/WebService, started once on a free loopback port.
    /// </summary>
    public class WebServiceFixture : IDisposable
    {
        /// <summary>
        /// Each test reads its Address through the fixture.
        /// </summary>
        public readonly WebService.SoapServer Server;

        public WebServiceFixture()
        {
            Server = new WebService.SoapServer(FreePort());
            Server.Start();
        }

        internal static int FreePort()
        {
            // Binding port 0 lets the OS pick a free port. The port is read and released so the
            // server can bind it next.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            // Stops the server once the class's tests are done.
            Server.Dispose();
        }
    }

    public class WebServiceTests : IClassFixture<WebServiceFixture>
    {
        private readonly string address;

        public WebServiceTests(WebServiceFixture fixture)
        {
            address = fixture.Server.Address;
        }

        private ContextManager SignedIn(params string[] settings)
        {
            // Extra settings are appended after these, so a repeated key such as password
            // overrides the value given here.
            return NewContext(new[] { "qprwebserviceaddress", address, "username", "ann", "password", "secret", "defaultimageformat", "png" }.Concat(settings).ToArray());
        }

        private object Calc(string formula)
        {
            // Uses a fresh context for each formula and disposes it afterwards.
            using (ContextManager context = SignedIn())
                return context.getExpressionEngine().evaluateExpressionAsObject(formula);
        }

        private static string Error(Action call)
        {
            return Assert.ThrowsAny<Exception>(call).Message;
        }

        [Fact]
        public void SignsInByPasswordPassedSessionOrWindows()
        {
            string session;
            using (ContextManager context = SignedIn())
            {
                // This session id is reused below for the passed-session sign-in.
                session = context.getExpressionEngine().evaluateExpressionAsString("WsSessionId()");
                Assert.False(string.IsNullOrEmpty(session));
                Assert.Equal("Ann", context.getWebServiceClient().getAttributeAsString("PG.1.11", "owner", ""));
            }
            // The passedsession mode takes the session id from the webservicesessionid setting
            // instead of a password, and the client reports that same id.
            using (ContextManager context = NewContext("qprwebserviceaddress", address, "qprauthenticationmode", "passedsession", "webservicesessionid", session))
            {
                Assert.Equal(session, context.getWebServiceClient().getWebServiceSessionId());
                Assert.Equal("Bob", context.getWebServiceClient().getAttributeAsString("PG.1.12", "owner", ""));
            }
            // In windows mode WsSessionId is the empty string, yet attribute reads still succeed.
            using (ContextManager context = NewContext("qprwebserviceaddress", address, "qprauthenticationmode", "windows", "wcfsecuritymode", "notconfigured"))
            {
                Assert.Equal("", context.getExpressionEngine().evaluateExpressionAsString("WsSessionId()"));
                Assert.Equal("Ann", context.getWebServiceClient().getAttributeAsString("PG.1.11", "owner", ""));
            }
        }

        [Fact]
        public void SignInAndCallErrorsAreWrapped()
        {
            // The wrong password overrides the default. The outer message names the Authenticate
            // method, the user name and the address, and the server's reason is the inner
            // exception.
            using (ContextManager context = SignedIn("password", "wrong"))
            {
                Exception error = Assert.ThrowsAny<Exception>(() => context.getWebServiceClient().getAttributeAsString("PG.1.11", "owner", ""));
                Assert.Equal("Error in Web Service's Authenticate method\r\nUsername: ann\r\nAddress: " + address, error.Message);
                Assert.Equal("Wrong username or password", error.InnerException.Message);
            }
            // Without a session id in passedsession mode, both the id getter and any call fail
            // with the same message.
            using (ContextManager context = NewContext("qprwebserviceaddress", address, "qprauthenticationmode", "passedsession"))
            {
                Assert.Equal("SELVANO Web service's session id is not passed as a parameter.", Error(() => context.getWebServiceClient().getWebServiceSessionId()));
                Assert.Equal("SELVANO Web service's session id is not passed as a parameter.", Error(() => context.getWebServiceClient().getAttributeAsString("PG.1.11", "owner", "")));
            }
            // The server rejects a session id it does not know, and its message is on the inner
            // exception.
            using (ContextManager context = NewContext("qprwebserviceaddress", address, "qprauthenticationmode", "passedsession", "webservicesessionid", "forged"))
                Assert.Equal("Session \"forged\" is not valid", Assert.ThrowsAny<Exception>(() => context.getWebServiceClient().getAttributeAsString("PG.1.11", "owner", "")).InnerException.Message);
            using (ContextManager context = SignedIn())
            {
                // Call errors name the method and each parameter with its quoted value, and the
                // server's reason is the inner exception.
                Exception error = Assert.ThrowsAny<Exception>(() => context.getWebServiceClient().getAttributeAsString("PG.9.9", "owner", "x"));
                Assert.Equal("Error in Web Service's GetAttributeAsString with parameters: objectid=\"PG.9.9\", attribute=\"owner\", options=\"x\"", error.Message);
                Assert.Equal("Object \"PG.9.9\" was not found", error.InnerException.Message);
                // Other queries here use the bracketed form. This bare id makes the server call
                // fail, and the message begins with the query parameter.
                Assert.StartsWith("Error in Web Service's QueryObjects with parameters: query=\"PG.1.11\"", Error(() => context.getWebServiceClient().queryObjects("PG.1.11", "", "", "id", "")));
            }
            using (ContextManager context = NewContext())
            {
                // With no address setting, the message says the configured address is empty.
                Assert.Equal("Configured SELVANO Web Service address is empty", Error(() => context.getWebServiceClient().getWebServiceSessionId()));
                // The client is given an endpoint configuration name directly, and the resulting
                // InvalidOperationException quotes that name.
                var unknownEndpoint = new WebServiceClient(context, WCFSecurityMode.none, SELVANOAuthenticationMode.password, "", address, "ann", "secret", "BasicHttpBinding_IService");
                Assert.Contains("'BasicHttpBinding_IService'", Assert.Throws<InvalidOperationException>(() => unknownEndpoint.getWebServiceSessionId()).Message);
            }
        }

        [Fact]
        public void ReadsAttributes()
        {
            // Reads one attribute, and an object without an owner gives the empty string.
            Assert.Equal("Ann", Calc("GetAttribute('PG.1.11', 'owner', '')"));
            Assert.Equal("", Calc("GetAttribute('PG.1.10', 'owner', '')"));
            // Several comma-separated ids give their values joined by the fifth argument.
            Assert.Equal("Ann;Bob", Calc("GetAttribute('PG.1.11,PG.1.12', 'owner', '', '', ';')"));
            // A relation argument reads the attribute from related objects, sorted by the sixth
            // argument and joined with ', '. 'children,children' follows the relation twice, down
            // to grandchildren.
            Assert.Equal("Invoicing, Order handling", Calc("GetAttribute('PG.1.10', 'name', '', 'children', ', ', 'name')"));
            Assert.Equal("Check order", Calc("GetAttribute('PG.1.10', 'name', '', 'children,children', ', ')"));
            // Values come back in the order of the attribute names. An unknown object gives an
            // empty array, and more than one object is an error.
            Assert.Equal(new[] { "Order handling", "Ann" }, Calc("GetAttributes('PG.1.11', 'name,owner')"));
            Assert.Empty((string[])Calc("GetAttributes('PG.9.9', 'name')"));
            Assert.Equal("Multiple objects were returned in \"getattributes\"", Assert.ThrowsAny<Exception>(() => Calc("GetAttributes('PG.1.11,PG.1.12', 'name')")).GetBaseException().Message);
        }

        [Fact]
        public void QueriesObjects()
        {
            // The arguments are query, criteria, sort attribute and returned attribute. Sorting by
            // name puts Invoicing (PG.1.12) before Order handling (PG.1.11).
            Assert.Equal(new[] { "PG.1.12", "PG.1.11" }, Calc("QueryObjects('[PG.1.10].children', '', 'name', 'id')"));
            Assert.Equal(new[] { "Order handling", "Invoicing" }, Calc("QueryObjects('[PG.1.10].children', '', 'owner', 'name')"));
            // Only one child passes the owner criteria, and an unknown object counts 0.
            Assert.Equal(1, Calc("QueryObjectsCount('[PG.1.10].children', 'owner=\"Ann\"', '')"));
            Assert.Equal(0, Calc("QueryObjectsCount('[PG.9.9]', '', '')"));
            // The children's cost sums to 1500.5 and averages 750.25 over two objects. When no
            // object matches, the average is null.
            Assert.Equal(1500.5, Calc("QueryObjectsSum('[PG.1.10].children', '', 'cost', '')"));
            Assert.Equal(750.25, Calc("QueryObjectsAverage('[PG.1.10].children', '', 'cost', '')"));
            Assert.Null(Calc("QueryObjectsAverage('[PG.1.10].children', 'owner=\"Nobody\"', 'cost', '')"));
            // Concatenate keeps every value from the children of both parents, while Unique on the
            // next line drops repeats.
            Assert.Equal("Ann/Ann/Bob", Calc("QueryObjectsConcatenate('[PG.1.10,PG.1.11].children', '', 'owner', 'owner', '', '/')"));
            Assert.Equal("Ann/Bob", Calc("QueryObjectsUnique('[PG.1.10,PG.1.11].children', '', 'owner', 'owner', '', '/')"));
            // children.children follows the relation twice, and the first result is the grandchild
            // PG.1.13.
            Assert.Equal("PG.1.13", Calc("QueryObjectsFirstAttribute('[PG.1.10].children.children', '', '', 'id')"));
            // Criteria can combine find, lower, AND, NOT, OR, <> and = on attributes such as
            // typename. Here they keep the item whose name contains check in any case.
            Assert.Equal("Check order", Calc("QueryObjectsFirstAttribute('[PG.1.11,PG.1.12,PG.1.13]', 'find(lower(\"CHECK\"), lower(name)) AND NOT (owner<>\"Ann\" OR typename=\"Process\")', '', 'name')"));
            using (ContextManager context = SignedIn())
            {
                // After C# unescaping, the criteria literal holds backslash-escaped double quotes,
                // so find looks for rush enclosed in double quotes. Only PG.1.11 has that.
                var rush = context.getWebServiceClient().queryObjects("[PG.1.11,PG.1.12]", "find(\"\\\"rush\\\"\", description)", "", "id", "");
                // Each child element is a ResultObject carrying its id.
                Assert.Equal(new[] { "PG.1.11" }, rush.ChildElements.Select(o => ((SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService.ResultObject)o).Id));
            }
            // From returns a data set. The as option renames a column and relation follows a
            // relation; the related cell of PG.1.12 holds two ids.
            Assert.Equal("id,title,owner,related|PG.1.12,Invoicing,Bob,PG.1.10,PG.1.20|PG.1.11,Order handling,Ann,PG.1.10",
                DataSetTests.Show(Calc("From('[PG.1.10].children', '', 'name', 'id,name(as=\"title\"),owner,related(relation=\"parents\")')")));
        }

        [Fact]
        public void SubAttributesAndLatestValuePeriod()
        {
            // The arguments are object, sub-attribute, field and a filter expression in which \\'
            // escapes the apostrophes around high. The next line's empty filter keeps every row.
            Assert.Equal(new[] { "late delivery" }, Calc("SubAttributesAsArray('PG.1.11', 'risks', 'name', 'level == \\'high\\'')"));
            Assert.Equal(new[] { "ann", "bob" }, Calc("SubAttributesAsArray('PG.1.11', 'risks', 'owner_name', '')"));
            // One column per requested field, in request order.
            Assert.Equal("name,level,owner_id|late delivery,high,7|wrong address,low,8",
                DataSetTests.Show(Calc("SubAttributesAsDataSet('PG.1.11', 'risks', ToArray('name,level,owner_id', ','))")));
            // The second argument can be a measure symbol or a series id, and an unknown symbol
            // gives the empty string.
            Assert.Equal("SC.1.62", Calc("LatestValuePeriod('SC.1.10', 'ACT')"));
            Assert.Equal("SC.1.61", Calc("LatestValuePeriod('SC.1.10', 'SC.1.52')"));
            Assert.Equal("", Calc("LatestValuePeriod('SC.1.10', 'NONE')"));
        }

        [Fact]
        public void DiagramPaths()
        {
            // Gives one path per route upward, with ancestor names joined top-down by '/'. PG.1.12
            // has two parents, so the next line gets two one-level paths, and an empty id gives an
            // empty array.
            Assert.Equal(new[] { "Sales/Order handling" }, Calc("DiagramPath('PG.1.13', 'name', 'parents', '/')"));
            Assert.Equal(new[] { "Finance", "Sales" }, Calc("DiagramPath('PG.1.12', 'name', 'parents', '/', '')"));
            Assert.Empty((string[])Calc("DiagramPath('', 'name', 'parents', '/')"));
        }

        [Fact]
        public void MetricsMeasureValues()
        {
            // Builds a data set from a column list and one object array per row.
            DataSet measures = DataSetTests.Table("element,symbol", new object[] { "SC.1.10", "ACT" }, new object[] { "SC.1.10", "TGT" }, new object[] { "SC.1.10", "NONE" });
            using (ContextManager context = SignedIn())
            {
                // One column is added per period returned. Symbols or periods without a value give
                // null cells.
                object result = context.getExpressionEngine().evaluateExpressionAsObject("MetricsMeasureValues(ds, 'element', 'symbol', 'value')", new Dictionary<string, object> { { "ds", measures } });
                Assert.Equal("element,symbol,Jan 2026,Feb 2026|SC.1.10,ACT,100,120|SC.1.10,TGT,90,null|SC.1.10,NONE,null,null", DataSetTests.Show(result));
            }
        }

        [Fact]
        public void ExecutesSearches()
        {
            // Scope parts are combined by scopecombining. Each part has a query, shown attributes
            // and nested criteria of type and, not or text, where text has a comparison type, case
            // sensitivity and an optional attribute.
            var configuration = System.Xml.Linq.XDocument.Parse(@"<executesearch xmlns='http://www.suitevendor.example/Suite/ExecuteSearch' scopecombining='or'>
  <scopepart query='[PG.1.10,PG.1.11].children'>
    <attribute name='Name'/>
    <attribute name='owner'/>
    <criteria type='and'>
      <criteria type='text' searchtext='ORDER' compariontype='contain' matchcase='false'/>
      <criteria type='not'><criteria type='text' searchtext='Check' compariontype='begin' matchcase='true' attribute='name'/></criteria>
    </criteria>
  </scopepart>
  <scopepart query='[PG.1.12]'>
    <criteria type='text' searchtext='Bob' compariontype='is' matchcase='true' attribute='owner'/>
  </scopepart>
</executesearch>");
            using (ContextManager context = SignedIn())
            {
                var parameters = new Dictionary<string, object> { { "configuration", configuration } };
                // With or, the parts' results are united: PG.1.11 from the first part (contains
                // ORDER in any case, but not a name starting with Check in exact case) and PG.1.12
                // from the second.
                Assert.Equal(new object[] { "PG.1.11", "PG.1.12" }, context.getExpressionEngine().evaluateExpressionAsObject("ExecuteSearch(configuration)", parameters));
                configuration.Root.SetAttributeValue("scopecombining", "and");
                // With and, the two parts share no object, so the result is empty.
                Assert.Empty((object[])context.getExpressionEngine().evaluateExpressionAsObject("ExecuteSearch(configuration)", parameters));
                configuration.Root.SetAttributeValue("scopecombining", "or");
                // A trailing backslash stops the exact owner match, leaving only the first part's
                // result.
                configuration.Root.Descendants().Single(criteria => (string)criteria.Attribute("searchtext") == "Bob").SetAttributeValue("searchtext", "Bob\\");
                Assert.Equal(new object[] { "PG.1.11" }, context.getExpressionEngine().evaluateExpressionAsObject("ExecuteSearch(configuration)", parameters));
            }
        }

        [Fact]
        public void GraphsAndFiles()
        {
            using (ContextManager context = SignedIn())
            {
                ExpressionEngine engine = context.getExpressionEngine();
                // The test checks the first four bytes of the image. An object without a graph
                // gives an empty array.
                byte[] graph = (byte[])engine.evaluateExpressionAsObject("QprGraphData('PG.1.11,PG.1.12', '')");
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, graph.Take(4));
                // The media type follows the default image format setting unless the options name
                // another type.
                Assert.Equal("image/png", engine.evaluateExpressionAsObject("QprGraphMediaType('PG.1.11', '')"));
                Assert.Equal("image/gif", engine.evaluateExpressionAsObject("QprGraphMediaType('PG.1.11', 'w=10,type=gif')"));
                Assert.Empty((byte[])engine.evaluateExpressionAsObject("QprGraphData('PG.1.12', '')"));
                // Embedded file data is raw bytes, decoded here as UTF-8. An object without the
                // file gives an empty array.
                Assert.Equal("Pack carefully.", System.Text.Encoding.UTF8.GetString((byte[])engine.evaluateExpressionAsObject("QprEmbeddedFileData('PG.1.11', 'instructions', '')")));
                Assert.Empty((byte[])engine.evaluateExpressionAsObject("QprEmbeddedFileData('PG.1.12', 'instructions', '')"));
                // The stream for PG.1.11 alone matches the bytes returned for both ids, since
                // PG.1.12 has no graph.
                using (Stream stream = context.getWebServiceClient().getGraphAsStream("PG.1.11", "type=png"))
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    Assert.Equal(graph, copy.ToArray());
                }
            }
        }

        [Fact]
        public void PortalUrl()
        {
            // The link is the server address followed by the portal path, with object and view
            // query parameters.
            Assert.Equal(address + "portal/?object=PG.1.11&view=diagram", Calc("GetPortalUrl('PG.1.11', 'diagram', '')"));
            Assert.StartsWith("Error in Web Service's GetPortalUrl with parameters: objectid=\"PG.9.9\"", Assert.ThrowsAny<Exception>(() => Calc("GetPortalUrl('PG.9.9', 'diagram', '')")).Message);
        }

        [Fact]
        public void WritesObjects()
        {
            using (ContextManager context = SignedIn())
            {
                IWebServiceClient client = context.getWebServiceClient();
                // The arguments are model, type, name, parent id, attribute name/value pairs and
                // options, and the result is the new full id. Empty parent and null attributes are
                // accepted.
                string first = client.createObject("PG.1", "Activity", "Ship", "PG.1.10", new[] { new[] { "owner", "Cid" } }, "");
                string second = client.createObject("PG.1", "Activity", "Bill", "", null, "");
                Assert.StartsWith("PG.1.", first);
                Assert.NotEqual(first, second);
                Assert.Equal("Cid", client.getAttributeAsString(first, "owner", ""));
                // The parents relation holds the parent given at creation.
                Assert.Equal(new[] { "PG.1.10" }, context.getExpressionEngine().evaluateExpressionAsObject("QueryObjects('[" + first + "].parents', 'typename=\"Process\"', '', 'id')"));

                client.setAttribute(first, "owner", "Dan", "");
                Assert.Equal("Dan", client.getAttributeAsString(first, "owner", ""));
                // Every pair is applied to every comma-separated id, so two objects with cost 5
                // sum to 10.
                client.setAttributes(first + "," + second, new[] { new[] { "owner", "Eve" }, new[] { "cost", "5" } }, "");
                Assert.Equal("Eve/Eve", context.getExpressionEngine().evaluateExpressionAsObject("QueryObjectsConcatenate('[" + first + "," + second + "]', '', '', 'owner', '', '/')"));
                Assert.Equal(10d, context.getExpressionEngine().evaluateExpressionAsObject("QueryObjectsSum('[" + first + "," + second + "]', '', 'cost', '')"));

                // After the delete the count is 1, and deleting or setting on the removed id again
                // fails with a wrapped call error.
                client.deleteObject(second, "");
                Assert.Equal(1, context.getExpressionEngine().evaluateExpressionAsObject("QueryObjectsCount('[" + first + "," + second + "]', '', '')"));
                Assert.StartsWith("Error in Web Service's DeleteObject with parameters: objectid=\"" + second + "\"", Error(() => client.deleteObject(second, "")));
                Assert.StartsWith("Error in Web Service's SetAttribute with parameters", Error(() => client.setAttribute(second, "owner", "x", "")));
            }
        }
    }
}
