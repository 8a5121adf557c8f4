/*
 * Starts the built adapter executable under mono as its own process, watches its standard output
 * for expected log lines, and talks to it as a client that sends and receives one JSON object per
 * line over TCP on localhost. The first test checks the connection handshake: a client id other
 * than the first start argument, or a version other than the adapter's, gets an error object,
 * while the right pair gets a null result. That client then sends a CreateWorkbook request and
 * receives a LogMessage push before the response. Closing the connection makes the adapter log and
 * exit. The second test checks that a start with too few arguments ends the adapter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// the Excel stand-in is one running Excel shared by every test
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalnoDex.Excel.Tests
{
    /// <summary>
    /// The built adapter, started as the GalnoDex desktop app starts it, with a client over the runtime's TCP channel
    /// </summary>
    public class AdapterTests
    {
        [Fact]
        public void OnlyTheOwnerAppWithTheAdapterVersionConnects()
        {
            // The port is chosen here and passed to the adapter as its third argument, so the
            // adapter and the clients agree on it.
            var port = GetFreePort();
            using (var adapter = StartAdapter("app-1", "NO_LICENSE_KEY", port.ToString(), "undefined", "excel", "true"))
            {
                // Connecting before this line appears could hit a port that is not listening yet.
                WaitForLog(adapter, "Waiting for client app-1 to connect via channel excel");

                // Each Client is a new TCP connection, so each refused handshake starts from
                // scratch.
                using (var client = new Client(port))
                {
                    Assert.Equal("Client not permitted", (string)client.Connect("app-2", "1.0")["error"]);
                }
                using (var client = new Client(port))
                {
                    Assert.StartsWith("Adapter version mismatch", (string)client.Connect("app-1", "9.9")["error"]);
                }
                using (var client = new Client(port))
                {
                    // A successful handshake answers with result set to JSON null rather than an
                    // error.
                    Assert.Equal(JTokenType.Null, client.Connect("app-1", "1.0")["result"].Type);

                    client.Send("CreateWorkbook");
                    // The LogMessage push is asserted to arrive before the CreateWorkbook
                    // response, so this order of reads matters.
                    var log = client.Read();
                    Assert.Equal("LogMessage", (string)log["topic"]);
                    Assert.StartsWith("Created workbook", (string)log["payload"]["message"]);
                    var response = client.Read();
                    Assert.Equal("CreateWorkbook", (string)response["topic"]);
                    Assert.True(Guid.TryParse((string)response["result"], out _));
                }

                // Leaving the using block closes the client's connection, which the adapter takes
                // as its cue to exit.
                WaitForLog(adapter, "Client app-1 disconnected, exiting");
                Assert.True(adapter.WaitForExit(15000));
            }
        }

        [Fact]
        public void FewerThanSixArgumentsEndTheAdapter()
        {
            // Only two of the six arguments are given.
            using (var adapter = StartAdapter("app-1", "NO_LICENSE_KEY"))
            {
                WaitForLog(adapter, "Incorrect number of arguments detected, exiting");
                Assert.True(adapter.WaitForExit(15000));
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick a free loopback port. Stopping the listener releases
        /// it, so the adapter can bind it.
        /// </summary>
        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The arguments are joined with single spaces and not quoted, so each must be free of
        /// spaces.
        /// </summary>
        private static Process StartAdapter(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalnoDex.Excel.exe");
            return Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {string.Join(" ", args)}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
        }

        /// <summary>
        /// Reads and discards output lines until one contains the text, so later waits see only
        /// later lines. Each line gets 30 s, and a null line means the output stream closed because
        /// the process ended.
        /// </summary>
        private static void WaitForLog(Process adapter, string text)
        {
            while (true)
            {
                var line = adapter.StandardOutput.ReadLineAsync();
                Assert.True(line.Wait(30000), $"no log within 30 s while waiting for: {text}");
                Assert.True(line.Result != null, $"the adapter ended before logging: {text}");
                if (line.Result.Contains(text))
                {
                    return;
                }
            }
        }

        private class Client : IDisposable
        {
            private readonly TcpClient tcpClient;
            private readonly StreamReader reader;
            private readonly StreamWriter writer;

            public Client(int port)
            {
                // A 30 s receive timeout makes a missing reply fail the test instead of blocking
                // it forever.
                tcpClient = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 30000 };
                reader = new StreamReader(tcpClient.GetStream());
                // AutoFlush sends each line at once, which is needed because every send is
                // followed by a blocking read of the reply.
                writer = new StreamWriter(tcpClient.GetStream()) { AutoFlush = true };
            }

            public JObject Connect(string uuid, string version)
            {
                // The handshake names the channel and the client id, and carries the adapter
                // version in its payload.
                writer.WriteLine(JsonConvert.SerializeObject(new { channel = "excel", uuid, payload = new { version } }));
                return Read();
            }

            public void Dispose()
            {
                tcpClient.Close();
            }

            public JObject Read()
            {
                // Each reply is one line of JSON. A closed stream gives a null line, which makes
                // Parse throw.
                return JObject.Parse(reader.ReadLine());
            }

            public void Send(string topic)
            {
                writer.WriteLine(JsonConvert.SerializeObject(new { topic }));
            }
        }
    }
}
