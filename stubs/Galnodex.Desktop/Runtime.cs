// Stand-in for the GalnoDex runtime and its .NET adapter (Galnodex.Desktop), the maker's own and not served by NuGet.
// It holds only the members that GalnoDexAdapter calls, and is the runtime itself here: Connect listens on 127.0.0.1
// at the given port and serves channel clients over TCP (see Messaging.cs). Licence key, security realm, UUID and the
// connect options are kept but change nothing.
using Galnodex.Desktop.Messaging;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Galnodex.Desktop
{
    public enum PortDiscoveryMode
    {
        NO_PORT_DISCOVERY
    }

    [Flags]
    public enum RuntimeConnectOptions
    {
        EXIT_PROCESS_ON_UNEXPECTED_EXIT = 1,
        USE_TASKKILL_USING_PID = 2,
        USE_PROCESS_STILL_ACTIVE_CHECK = 4,
        WAIT_FOR_VALID_PORT = 8
    }

    public class RuntimeOptions
    {
        public string LicenseKey { get; set; }
        public int Port { get; set; }
        public PortDiscoveryMode PortDiscoveryMode { get; set; }
        public RuntimeConnectOptions RuntimeConnectOptions { get; set; }
        public int RuntimeConnectTimeout { get; set; }
        public string SecurityRealm { get; set; }
        public string UUID { get; set; }
    }

    public class Runtime
    {
        private readonly RuntimeOptions options;

        private Runtime(RuntimeOptions options)
        {
            this.options = options;
        }

        public event EventHandler ConnectTimeout;

        public InterApplicationBus InterApplicationBus { get; } = new InterApplicationBus();

        public static Runtime GetRuntimeInstance(RuntimeOptions options)
        {
            return new Runtime(options);
        }

        /// <summary>
        /// Listens on the port in the background, retrying until RuntimeConnectTimeout, then calls back and serves clients
        /// </summary>
        public void Connect(Action connectedCallback)
        {
            Task.Run(() =>
            {
                var listener = new TcpListener(IPAddress.Loopback, options.Port);
                var deadline = DateTime.UtcNow.AddMilliseconds(options.RuntimeConnectTimeout);
                while (true)
                {
                    try
                    {
                        listener.Start();
                        break;
                    }
                    catch (SocketException) when (DateTime.UtcNow < deadline)
                    {
                        Thread.Sleep(250);
                    }
                    catch (SocketException)
                    {
                        ConnectTimeout?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                }

                connectedCallback();
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Task.Run(() => InterApplicationBus.Channel.Serve(client));
                }
            });
        }
    }
}
