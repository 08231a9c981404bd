// Replacement for the MQTT client library the scripts were written against: the members they call,
// handing the work on to MQTTnet.
using System;
using System.Buffers;
using System.Text;
using MQTTnet;
using MQTTnet.Protocol;

namespace MqttLib
{
    public enum QoS { BestEfforts }

    public delegate void ConnectionDelegate(object sender, EventArgs e);
    public delegate bool PublishArrivedDelegate(object sender, PublishArrivedArgs e);

    public class PublishArrivedArgs : EventArgs
    {
        public PublishArrivedArgs(string topic, MqttPayload payload) { Topic = topic; Payload = payload; }
        public string Topic { get; }
        public MqttPayload Payload { get; }
    }

    public class MqttPayload
    {
        internal readonly byte[] data;
        public MqttPayload(byte[] data) => this.data = data;
        public static explicit operator MqttPayload(string text) => new MqttPayload(Encoding.UTF8.GetBytes(text));
        public static explicit operator string(MqttPayload payload) => Encoding.UTF8.GetString(payload.data);
    }

    public interface IMqtt
    {
        event ConnectionDelegate Connected;
        event ConnectionDelegate ConnectionLost;
        event PublishArrivedDelegate PublishArrived;
        bool IsConnected { get; }
        void Connect(bool cleanStart);
        void Subscribe(string topic, QoS qos);
        void Publish(string topic, MqttPayload payload, QoS qos, bool retain);
        void Disconnect();
    }

    public static class MqttClientFactory
    {
        /// <param name="connString">tcp://host:port</param>
        public static IMqtt CreateClient(string connString, string clientId, string username, string password, object persistence)
        {
            Uri broker = new Uri(connString);
            return new Client(new MqttClientOptionsBuilder().WithTcpServer(broker.Host, broker.Port)
                .WithClientId(clientId).WithCredentials(username, password).Build());
        }
    }

    class Client : IMqtt
    {
        readonly IMqttClient client = new MQTTnet.MqttClientFactory().CreateMqttClient();
        readonly MqttClientOptions options;
        bool leaving;

        public event ConnectionDelegate Connected;
        public event ConnectionDelegate ConnectionLost;
        public event PublishArrivedDelegate PublishArrived;

        public Client(MqttClientOptions options)
        {
            this.options = options;
            client.ApplicationMessageReceivedAsync += e =>
            {
                PublishArrived?.Invoke(this, new PublishArrivedArgs(e.ApplicationMessage.Topic, new MqttPayload(e.ApplicationMessage.Payload.ToArray())));
                return System.Threading.Tasks.Task.CompletedTask;
            };
            client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected && !leaving)
                    ConnectionLost?.Invoke(this, EventArgs.Empty);
                return System.Threading.Tasks.Task.CompletedTask;
            };
        }

        public bool IsConnected => client.IsConnected;

        /// <summary>Waits for the broker; a refused connection leaves the client disconnected.</summary>
        public void Connect(bool cleanStart)
        {
            options.CleanSession = cleanStart;
            leaving = false;
            try { client.ConnectAsync(options).GetAwaiter().GetResult(); }
            catch (Exception) { return; }
            Connected?.Invoke(this, EventArgs.Empty);
        }

        public void Subscribe(string topic, QoS qos) =>
            client.SubscribeAsync(topic, (MqttQualityOfServiceLevel)qos).GetAwaiter().GetResult();

        public void Publish(string topic, MqttPayload payload, QoS qos, bool retain) =>
            client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload.data)
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qos).WithRetainFlag(retain).Build()).GetAwaiter().GetResult();

        public void Disconnect()
        {
            leaving = true;
            client.DisconnectAsync().GetAwaiter().GetResult();
        }
    }
}
