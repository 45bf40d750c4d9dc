// Starts the stand-in for the suite's web service: dotnet run --project stubs/WebService -- PORT
using System;
using System.Threading;

namespace WebService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: dotnet run --project stubs/WebService -- PORT");
                return 1;
            }
            using (var server = new SoapServer(port))
            {
                server.Start();
                Console.WriteLine("Web service stand-in listening at " + server.Address);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
