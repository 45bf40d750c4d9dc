// Stand-in for the modelling and metrics servers behind their COM APIs: the connection and
// sign-in steps that both clients share, and the seed data that both servers load.
using System;
using System.Xml.Linq;

namespace Interop
{
    /// <summary>
    /// The connection state of one client application. Return code 0 means success.
    /// </summary>
    public abstract class StandInApplication
    {
        protected bool connected;
        protected bool signedIn;

        public int ConnectToServer(string server, int port)
        {
            if (string.IsNullOrEmpty(server) || port < 1 || port > 65535) return 1;
            connected = true;
            return 0;
        }

        public int Authenticate(string user, string password, string domain)
        {
            if (!connected || string.IsNullOrEmpty(user)) return 2;
            signedIn = true;
            return 0;
        }

        protected int Disconnect()
        {
            connected = signedIn = false;
            return 0;
        }
    }

    internal static class SeedData
    {
        /// <summary>
        /// The part of the shipped models.xml for one server: "modelling" or "metrics".
        /// </summary>
        public static XElement Load(string server)
        {
            using (var stream = typeof(SeedData).Assembly.GetManifestResourceStream("models.xml"))
            {
                return XDocument.Load(stream).Root.Element(server);
            }
        }
    }
}
