// Stand-in for the suite's web service: a plain SOAP 1.2 (WS-Addressing 1.0) server on 127.0.0.1
// that reads each request with System.ServiceModel.Channels.Message, calls the StandInService
// operation that the action names, and writes the reply or a SOAP fault.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace WebService
{
    public class SoapServer : IDisposable
    {
        private const string ServiceNamespace = "http://tempuri.org/";
        private static readonly MessageVersion Version = MessageVersion.Soap12WSAddressing10;
        private readonly HttpListener listener = new HttpListener();
        private readonly StandInService service;

        public string Address { get; private set; }

        public SoapServer(int port)
        {
            Address = "http://127.0.0.1:" + port + "/";
            using (Stream data = typeof(SoapServer).Assembly.GetManifestResourceStream("webservice.xml"))
                service = new StandInService(new ObjectStore(XDocument.Load(data).Root), Address);
            listener.Prefixes.Add(Address);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext http;
                try { http = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    byte[] body;
                    using (var copy = new MemoryStream())
                    {
                        http.Request.InputStream.CopyTo(copy);
                        body = copy.ToArray();
                    }
                    Message reply = Dispatch(Message.CreateMessage(XmlDictionaryReader.CreateTextReader(body, XmlDictionaryReaderQuotas.Max), int.MaxValue, Version));
                    http.Response.StatusCode = reply.IsFault ? 500 : 200;
                    http.Response.ContentType = "application/soap+xml; charset=utf-8";
                    using (var buffer = new MemoryStream())
                    {
                        using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(buffer, new UTF8Encoding(false), false))
                            reply.WriteMessage(writer);
                        http.Response.ContentLength64 = buffer.Length;
                        buffer.WriteTo(http.Response.OutputStream);
                    }
                }
                catch (Exception)
                {
                    http.Response.StatusCode = 400;
                }
                http.Response.Close();
            }
        }

        private Message Dispatch(Message request)
        {
            Message reply;
            try
            {
                string action = request.Headers.Action ?? "";
                MethodInfo operation = typeof(IService).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
                if (operation == null || action != ServiceNamespace + "IService/" + operation.Name)
                    throw new ArgumentException("Unknown action \"" + action + "\"");
                object[] arguments;
                using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
                {
                    reader.ReadStartElement(operation.Name, ServiceNamespace);
                    arguments = operation.GetParameters().Select(parameter =>
                    {
                        reader.MoveToContent();
                        return new DataContractSerializer(parameter.ParameterType, parameter.Name, ServiceNamespace).ReadObject(reader, true);
                    }).ToArray();
                }
                object result;
                try { result = operation.Invoke(service, arguments); }
                catch (TargetInvocationException ex) { throw ex.InnerException; }
                reply = Message.CreateMessage(Version, action + "Response", new ResponseWriter(operation, result));
            }
            catch (Exception ex)
            {
                reply = Message.CreateMessage(Version, FaultCode.CreateSenderFaultCode(new FaultCode("Error", ServiceNamespace)), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        /// <summary>
        /// The body of a reply: the operation's response wrapper around its result, a stream as
        /// base64 content.
        /// </summary>
        private class ResponseWriter : BodyWriter
        {
            private readonly MethodInfo operation;
            private readonly object result;

            public ResponseWriter(MethodInfo operation, object result) : base(true)
            {
                this.operation = operation;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(operation.Name + "Response", ServiceNamespace);
                string resultName = operation.Name + "Result";
                if (operation.ReturnType == typeof(Stream))
                {
                    byte[] content = ((MemoryStream)result).ToArray();
                    writer.WriteStartElement(resultName, ServiceNamespace);
                    writer.WriteBase64(content, 0, content.Length);
                    writer.WriteEndElement();
                }
                else if (operation.ReturnType != typeof(void))
                {
                    new DataContractSerializer(operation.ReturnType, resultName, ServiceNamespace).WriteObject(writer, result);
                }
                writer.WriteEndElement();
            }
        }
    }
}
