// Stand-in for the channel messaging of the GalnoDex runtime's .NET adapter (see Runtime.cs).
// A client sends one JSON object a line: first {"channel","uuid","payload"} to connect, then {"topic","payload"}
// requests, each answered by {"topic","result"} or {"topic","error"}. DispatchAsync sends {"topic","payload"}.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Galnodex.Desktop.Messaging
{
    public class InterApplicationBus
    {
        public Channel Channel { get; } = new Channel();
    }

    public class Channel
    {
        private readonly ConcurrentDictionary<string, ChannelProvider> providers = new ConcurrentDictionary<string, ChannelProvider>();

        public ChannelProvider CreateProvider(string channelName)
        {
            return providers[channelName] = new ChannelProvider();
        }

        internal void Serve(TcpClient tcpClient)
        {
            using (tcpClient)
            {
                var stream = tcpClient.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                ChannelProvider provider = null;
                ChannelClient client = null;
                try
                {
                    var connectRequest = JObject.Parse(reader.ReadLine() ?? "{}");
                    var channelName = (string)connectRequest["channel"] ?? "";
                    client = new ChannelClient(new Endpoint((string)connectRequest["uuid"], writer));
                    if (!providers.TryGetValue(channelName, out provider) || !provider.IsOpen)
                    {
                        throw new InvalidOperationException($"No channel {channelName} is open");
                    }
                    provider.Connect(client, connectRequest["payload"]);
                }
                catch (Exception ex)
                {
                    new Endpoint(null, writer).Send(new JObject { ["error"] = ex.Message });
                    return;
                }

                client.RemoteEndpoint.Send(new JObject { ["result"] = null });
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        client.RemoteEndpoint.Send(provider.Handle(line));
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    provider.Disconnect(client);
                }
            }
        }
    }

    public class ChannelProvider
    {
        private readonly ConcurrentDictionary<string, Func<JToken, object>> topics = new ConcurrentDictionary<string, Func<JToken, object>>();

        public event EventHandler<ChannelConnectedEventArgs> ClientConnected;
        public event EventHandler<ChannelDisconnectedEventArgs> ClientDisconnected;

        internal bool IsOpen { get; private set; }

        public Task DispatchAsync(Endpoint endpoint, string topic, object payload)
        {
            endpoint.Send(new JObject { ["topic"] = topic, ["payload"] = payload == null ? null : JToken.FromObject(payload) });
            return Task.CompletedTask;
        }

        public Task OpenAsync()
        {
            IsOpen = true;
            return Task.CompletedTask;
        }

        public void RegisterTopic(string topic, Action listener)
        {
            topics[topic] = payload => { listener(); return null; };
        }

        public void RegisterTopic<T>(string topic, Action<T> listener)
        {
            topics[topic] = payload => { listener(ReadPayload<T>(payload)); return null; };
        }

        public void RegisterTopic<TResult>(string topic, Func<TResult> listener)
        {
            topics[topic] = payload => listener();
        }

        public void RegisterTopic<T, TResult>(string topic, Func<T, TResult> listener)
        {
            topics[topic] = payload => listener(ReadPayload<T>(payload));
        }

        internal void Connect(ChannelClient client, JToken payload)
        {
            ClientConnected?.Invoke(this, new ChannelConnectedEventArgs(client, payload));
        }

        internal void Disconnect(ChannelClient client)
        {
            ClientDisconnected?.Invoke(this, new ChannelDisconnectedEventArgs(client));
        }

        internal JObject Handle(string request)
        {
            string topic = null;
            try
            {
                var message = JObject.Parse(request);
                topic = (string)message["topic"];
                if (topic == null || !topics.TryGetValue(topic, out var listener))
                {
                    throw new InvalidOperationException($"Unknown topic {topic}");
                }

                var result = listener(message["payload"]);
                return new JObject { ["topic"] = topic, ["result"] = result == null ? null : JToken.FromObject(result) };
            }
            catch (Exception ex)
            {
                return new JObject { ["topic"] = topic, ["error"] = ex.Message };
            }
        }

        private static T ReadPayload<T>(JToken payload)
        {
            return payload == null || payload.Type == JTokenType.Null ? default(T) : payload.ToObject<T>();
        }
    }

    public class Endpoint
    {
        private readonly TextWriter writer;

        internal Endpoint(string uuid, TextWriter writer)
        {
            Uuid = uuid;
            this.writer = writer;
        }

        public string Uuid { get; }

        internal void Send(JObject message)
        {
            lock (writer)
            {
                writer.WriteLine(message.ToString(Formatting.None));
            }
        }
    }

    public class ChannelClient
    {
        internal ChannelClient(Endpoint remoteEndpoint)
        {
            RemoteEndpoint = remoteEndpoint;
        }

        public Endpoint RemoteEndpoint { get; }
    }

    public class ChannelConnectedEventArgs : EventArgs
    {
        internal ChannelConnectedEventArgs(ChannelClient client, JToken payload)
        {
            Client = client;
            Payload = payload;
        }

        public ChannelClient Client { get; }

        /// <summary>
        /// The client's connect payload, e.g. { version: "1.0" }
        /// </summary>
        public dynamic Payload { get; }
    }

    public class ChannelDisconnectedEventArgs : EventArgs
    {
        internal ChannelDisconnectedEventArgs(ChannelClient client)
        {
            Client = client;
        }

        public ChannelClient Client { get; }
    }
}
