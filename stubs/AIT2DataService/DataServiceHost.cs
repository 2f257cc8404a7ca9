// Stands in for the pharmacy's data server: answers the SOAP 1.1 posts of the SellaNia clients at
// <uri>v9/IAIT2…LightService… and <uri>v1/IAIT2StatusLightService, reading and writing the bodies
// with the same BDS Hyperion formatter the clients use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using BDS.WCF.Serialization;

namespace AIT2DataService
{
    /// <summary>
    /// The server, started in-process (tests) or by Program. Dispose stops it.
    /// </summary>
    public sealed class DataServiceHost : IDisposable
    {
        private const string DispatcherNamespace = "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher";

        /// <summary>
        /// The contracts the SellaNia clients build their channels on; the path is "vN/" + interface name.
        /// </summary>
        private static readonly Type[] ContractTypes =
        {
            typeof(VelviTix.Service.v9.IAIT2ApothekenInfoLightServiceQuery),
            typeof(VelviTix.Service.v9.IAIT2ArtikelLightServiceCommand),
            typeof(VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery),
            typeof(VelviTix.Service.v9.IAIT2InventurLightServiceCommand),
            typeof(VelviTix.Service.v9.IAIT2InventurLightServiceQuery),
            typeof(VelviTix.Service.v9.IAIT2LagerortLightServiceCommand),
            typeof(VelviTix.Service.v9.IAIT2LagerortLightServiceQuery),
            typeof(VelviTix.Service.v9.IAIT2UserLightServiceQuery),
            typeof(VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand),
            typeof(VelviTix.Service.v9.IAIT2WareneingangsLightServiceQuery),
            typeof(VelviTix.StatusService.v1.IAIT2StatusLightService),
        };

        private readonly HttpListener _listener;
        private readonly Dictionary<string, Dictionary<string, OperationDescription>> _endpoints;
        private readonly MessageEncoder _encoder;
        private readonly PharmacyService _service;

        private DataServiceHost(int port, PharmacyState state)
        {
            State = state;
            _service = new PharmacyService(state);
            Port = port;
            BaseUri = "http://" + IPAddress.Loopback + ":" + port + "/";
            _endpoints = ContractTypes.ToDictionary(
                t => t.Namespace.Substring(t.Namespace.LastIndexOf('.') + 1) + "/" + t.Name,
                t => Describe(t, BaseUri).Operations.ToDictionary(o => o.Messages[0].Action, o => o),
                StringComparer.OrdinalIgnoreCase);

            var encoding = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);
            XmlDictionaryReaderQuotas.Max.CopyTo(encoding.ReaderQuotas);
            _encoder = encoding.CreateMessageEncoderFactory().Encoder;

            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUri);
            _listener.Start();
            Task.Run(Listen);
        }

        /// <summary>
        /// Loads the data file and listens on the loopback address, on port (0: a free one).
        /// </summary>
        public static DataServiceHost Start(int port, string dataFile)
        {
            return new DataServiceHost(port == 0 ? FreePort() : port, PharmacyState.Load(dataFile));
        }

        /// <summary>
        /// A data file shipped beside this assembly, e.g. "ait2.json" or "ait.json".
        /// </summary>
        public static string ShippedDataFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(DataServiceHost).Assembly.Location), "data", name);
        }

        public int Port { get; }

        /// <summary>
        /// Ends in "/", as SellaNia's SetupContainer expects.
        /// </summary>
        public string BaseUri { get; }

        /// <summary>
        /// The server's state; lock it while reading it during calls.
        /// </summary>
        public PharmacyState State { get; }

        /// <summary>
        /// Called with one line per answered post, if set.
        /// </summary>
        public Action<string> Log { get; set; }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The contract exactly as a client's ChannelFactory describes it (actions, inherited
        /// operations, declared faults).
        /// </summary>
        private static ContractDescription Describe(Type contract, string uri)
        {
            var factory = (ChannelFactory)Activator.CreateInstance(typeof(ChannelFactory<>).MakeGenericType(contract),
                new BasicHttpBinding(), new EndpointAddress(uri));
            return factory.Endpoint.Contract;
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');
                if (!_endpoints.TryGetValue(path, out Dictionary<string, OperationDescription> operations))
                {
                    response.StatusCode = 404;
                    return;
                }
                if (context.Request.HttpMethod != "POST")
                {
                    response.StatusCode = 405;
                    return;
                }

                string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                Message request = _encoder.ReadMessage(context.Request.InputStream, int.MaxValue, context.Request.ContentType);
                bool isFault;
                byte[] reply;
                if (operations.TryGetValue(action, out OperationDescription operation))
                {
                    reply = Invoke(operation, request, out isFault);
                }
                else
                {
                    isFault = true;
                    reply = Encode(Fault(null, new ActionNotSupportedException("Die Aktion '" + action + "' wird unter /" + path + " nicht angeboten.")));
                }

                Log?.Invoke("POST /" + path + " " + (operation?.Name ?? action) + (isFault ? " -> Fault" : " -> OK"));
                response.StatusCode = isFault ? 500 : 200;
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = reply.Length;
                response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception ex)
            {
                Log?.Invoke("Fehler beim Beantworten: " + ex.Message);
                response.StatusCode = 400;
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads the arguments, calls the operation on the state and writes the answer or the fault,
        /// all under the state's lock, so each call sees and leaves consistent data.
        /// </summary>
        private byte[] Invoke(OperationDescription operation, Message request, out bool isFault)
        {
            var formatter = new HyperionMessageFormatter(operation);
            MethodInfo method = operation.SyncMethod;
            var arguments = new object[method.GetParameters().Length];
            lock (State)
            {
                Exception error;
                try
                {
                    formatter.DeserializeRequest(request, arguments);
                    object result = method.Invoke(_service, arguments);
                    isFault = false;
                    return Encode(formatter.SerializeReply(MessageVersion.Soap11, new object[0], result));
                }
                catch (Exception ex)
                {
                    error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                }
                isFault = true;
                try
                {
                    return Encode(Fault(operation, error));
                }
                catch (Exception)
                {
                    // A declared fault whose detail can't be written goes out as ExceptionDetail.
                    return Encode(Fault(null, error));
                }
            }
        }

        /// <summary>
        /// As WCF's HTTP channels do for SOAP 1.1 without WS-Addressing, the action travels in the
        /// SOAPAction header only, never in the envelope.
        /// </summary>
        private byte[] Encode(Message message)
        {
            message.Headers.Action = null;
            using (var body = new MemoryStream())
            {
                _encoder.WriteMessage(message, body);
                return body.ToArray();
            }
        }

        /// <summary>
        /// An exception whose type the operation declares as [FaultContract] travels as that typed
        /// fault (the client sees FaultException&lt;X&gt;); any other as ExceptionDetail, whose Type is
        /// the exception's full name (FaultException&lt;ExceptionDetail&gt; on the client).
        /// </summary>
        private static Message Fault(OperationDescription operation, Exception ex)
        {
            FaultDescription declared = operation?.Faults.FirstOrDefault(f => f.DetailType == ex.GetType());
            if (declared != null)
                return Message.CreateMessage(MessageVersion.Soap11, new FaultCode("Sender"), ex.Message, ex, declared.Action);
            return Message.CreateMessage(MessageVersion.Soap11, new FaultCode("InternalServiceFault", DispatcherNamespace), ex.Message,
                new ExceptionDetail(ex), DispatcherNamespace + "/fault");
        }
    }
}
