// Stands in for the Apache NMS client's ActiveMQ connection: it speaks STOMP 1.2 over TCP to the
// broker at the host and port of the URI (for example tcp://127.0.0.1:61613). Only the members
// that src/ESBMQMessage.cs calls are here. An ERROR frame from the broker becomes an exception.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly Uri uri;

        public ConnectionFactory(string uri)
        {
            this.uri = new Uri(uri);
        }

        public IConnection CreateConnection()
        {
            return new Connection(uri, null, null);
        }

        public IConnection CreateConnection(string userName, string password)
        {
            return new Connection(uri, userName, password);
        }
    }

    internal class Connection : IConnection, ISession
    {
        private readonly Uri uri;
        private readonly string userName;
        private readonly string password;
        private TcpClient client;
        private Stream stream;
        private int receipts;

        public Connection(Uri uri, string userName, string password)
        {
            this.uri = uri;
            this.userName = userName;
            this.password = password;
        }

        public void Start()
        {
            if (client != null)
                return;
            client = new TcpClient(uri.Host, uri.Port);
            stream = client.GetStream();
            var headers = new List<KeyValuePair<string, string>>
            {
                Header("accept-version", "1.2"),
                Header("host", uri.Host)
            };
            if (!string.IsNullOrEmpty(userName))
            {
                headers.Add(Header("login", userName));
                headers.Add(Header("passcode", password ?? ""));
            }
            WriteFrame("CONNECT", headers, null);
            string command = ReadFrame();
            if (command != "CONNECTED")
                throw new IOException("STOMP broker did not accept the connection: " + command);
        }

        /// <summary>
        /// Stop does nothing in this stub; in Apache NMS it halts delivery of incoming messages
        /// until Start is called again.
        /// </summary>
        public void Stop()
        {
        }

        public void Close()
        {
            if (client == null)
                return;
            try
            {
                Request("DISCONNECT", new List<KeyValuePair<string, string>>(), null);
            }
            finally
            {
                if (client != null)
                    client.Close();
                client = null;
            }
        }

        public ISession CreateSession()
        {
            // The session is the connection itself here, so ISession.Close closes the socket; in
            // Apache NMS a session is an object of its own, and closing it leaves the connection
            // open.
            return this;
        }

        public IMessageProducer CreateProducer(IDestination destination)
        {
            ActiveMQTopic topic = destination as ActiveMQTopic;
            string path = topic != null ? "/topic/" + topic.Name : "/queue/" + ((ActiveMQQueue)destination).Name;
            return new Producer(this, path);
        }

        /// <summary>
        /// Sends a frame with a receipt and waits for it, so that the broker's ERROR comes back here.
        /// </summary>
        internal void Request(string command, List<KeyValuePair<string, string>> headers, byte[] body)
        {
            if (client == null)
                throw new InvalidOperationException("The connection is not started.");
            string receipt = (++receipts).ToString(CultureInfo.InvariantCulture);
            headers.Add(Header("receipt", receipt));
            WriteFrame(command, headers, body);
            string answer = ReadFrame();
            if (answer != "RECEIPT")
                throw new IOException("STOMP broker answered " + answer + " to " + command);
        }

        internal static KeyValuePair<string, string> Header(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
        }

        private void WriteFrame(string command, List<KeyValuePair<string, string>> headers, byte[] body)
        {
            var text = new StringBuilder(command).Append('\n');
            foreach (var header in headers)
            {
                // CONNECT headers are sent as they are; every other frame escapes them.
                string name = command == "CONNECT" ? header.Key : Escape(header.Key);
                string value = command == "CONNECT" ? header.Value : Escape(header.Value ?? "");
                text.Append(name).Append(':').Append(value).Append('\n');
            }
            text.Append('\n');
            var frame = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes(text.ToString());
            frame.Write(head, 0, head.Length);
            if (body != null)
                frame.Write(body, 0, body.Length);
            frame.WriteByte(0);
            stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one frame and returns its command; an ERROR frame throws with the broker's message.
        /// </summary>
        private string ReadFrame()
        {
            string command;
            do
            {
                command = ReadLine();
            } while (command == "");
            string message = null;
            int length = -1;
            string line;
            while ((line = ReadLine()) != "")
            {
                int colon = line.IndexOf(':');
                string name = line.Substring(0, colon);
                if (name == "message" && message == null)
                    message = line.Substring(colon + 1);
                else if (name == "content-length" && length < 0)
                    length = int.Parse(line.Substring(colon + 1), CultureInfo.InvariantCulture);
            }
            var body = new MemoryStream();
            for (int i = 0; length < 0 || i < length; i++)
            {
                int b = ReadByte();
                if (length < 0 && b == 0)
                    break;
                body.WriteByte((byte)b);
            }
            if (length >= 0)
                ReadByte();
            if (command == "ERROR")
                throw Broken("STOMP ERROR from the broker: " + message + " " + Encoding.UTF8.GetString(body.ToArray()));
            return command;
        }

        private string ReadLine()
        {
            var line = new MemoryStream();
            int b;
            while ((b = ReadByte()) != '\n')
                line.WriteByte((byte)b);
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private int ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw Broken("The STOMP broker closed the connection.");
            return b;
        }

        /// <summary>
        /// The broker closes the connection after an ERROR frame, so Close has nothing left to do.
        /// </summary>
        private IOException Broken(string message)
        {
            client.Close();
            client = null;
            return new IOException(message);
        }
    }

    internal class Producer : IMessageProducer
    {
        private readonly Connection connection;
        private readonly string destination;

        public Producer(Connection connection, string destination)
        {
            this.connection = connection;
            this.destination = destination;
        }

        public ITextMessage CreateTextMessage(string text)
        {
            return new Message(Encoding.UTF8.GetBytes(text ?? ""), false);
        }

        public IBytesMessage CreateBytesMessage(byte[] body)
        {
            return new Message(body, true);
        }

        public void Send(IMessage message, MsgDeliveryMode deliveryMode, MsgPriority priority, TimeSpan timeToLive)
        {
            Message msg = (Message)message;
            var headers = new List<KeyValuePair<string, string>>
            {
                Connection.Header("destination", destination),
                Connection.Header("persistent", deliveryMode == MsgDeliveryMode.Persistent ? "true" : "false"),
                Connection.Header("priority", ((int)priority).ToString(CultureInfo.InvariantCulture))
            };
            if (timeToLive > TimeSpan.Zero)
            {
                long expires = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).Add(timeToLive).TotalMilliseconds;
                headers.Add(Connection.Header("expires", expires.ToString(CultureInfo.InvariantCulture)));
            }
            headers.AddRange(msg.Headers);
            // ActiveMQ delivers a frame with content-length as a bytes message, one without as text.
            if (msg.IsBytes)
                headers.Add(Connection.Header("content-length", msg.Body.Length.ToString(CultureInfo.InvariantCulture)));
            connection.Request("SEND", headers, msg.Body);
        }

        /// <summary>
        /// Disposing a producer does nothing in this stub; in Apache NMS it closes the producer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class Message : ITextMessage, IBytesMessage, IPrimitiveMap
    {
        internal readonly byte[] Body;
        internal readonly bool IsBytes;
        internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public Message(byte[] body, bool isBytes)
        {
            Body = body ?? new byte[0];
            IsBytes = isBytes;
        }

        public IPrimitiveMap Properties
        {
            get { return this; }
        }

        public void SetString(string key, string value)
        {
            Headers.RemoveAll(h => h.Key == key);
            Headers.Add(Connection.Header(key, value));
        }
    }
}
