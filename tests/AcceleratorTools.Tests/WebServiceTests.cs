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
        public readonly WebService.SoapServer Server;

        public WebServiceFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new WebService.SoapServer(port);
            Server.Start();
        }

        public void Dispose()
        {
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
            return NewContext(new[] { "qprwebserviceaddress", address, "username", "ann", "password", "secret", "defaultimageformat", "png" }.Concat(settings).ToArray());
        }

        private object Calc(string formula)
        {
            using (ContextManager context = SignedIn())
                return context.getExpressionEngine().evaluateExpressionAsObject(formula);
        }

        [Fact]
        public void SignsInWithPassword()
        {
            using (ContextManager context = SignedIn())
            {
                string session = context.getExpressionEngine().evaluateExpressionAsString("WsSessionId()");
                Assert.False(string.IsNullOrEmpty(session));
                Assert.Equal(session, context.getWebServiceClient().getWebServiceSessionId());
                Assert.Equal("Ann", context.getExpressionEngine().evaluateExpressionAsString("GetAttribute('PG.1.11', 'owner', '')"));
            }
        }
    }
}
