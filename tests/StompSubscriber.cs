/*
 * Connects to a STOMP broker over TCP, subscribes to one destination with a selector and reads
 * frames back, so tests can inspect what was published. The constructor performs the CONNECT and
 * SUBSCRIBE exchanges and checks each reply before any Read call. Read then parses the command,
 * headers and body of one frame from the same network stream, and socket reads give up after 20
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    /// <summary>
    /// A small STOMP 1.2 client that reads messages back from the broker.
    /// </summary>
    public sealed class StompSubscriber : IDisposable
    {
        public class Frame
        {
            public string Command;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
            public byte[] Body;
        }

        private readonly TcpClient client;
        private readonly NetworkStream stream;

        public StompSubscriber(string host, int port, string destination, string selector)
        {
            client = new TcpClient(host, port);
            client.ReceiveTimeout = 20000;
            stream = client.GetStream();
            Send("CONNECT\naccept-version:1.2\nhost:" + host + "\n\n");
            Assert(Read(), "CONNECTED");
            // With ack:auto the broker expects no ACK frames, and receipt:s requests a RECEIPT so
            // the subscription is confirmed before the constructor returns.
            Send("SUBSCRIBE\nid:0\nack:auto\ndestination:" + destination + "\nselector:" + selector + "\nreceipt:s\n\n");
            Assert(Read(), "RECEIPT");
        }

        /// <summary>
        /// An unexpected reply such as ERROR is raised as an IOException carrying the frame's body
        /// text.
        /// </summary>
        private static void Assert(Frame frame, string command)
        {
            if (frame.Command != command)
                throw new IOException(frame.Command + ": " + Encoding.UTF8.GetString(frame.Body));
        }

        private void Send(string frame)
        {
            // Every STOMP frame ends with a NUL byte.
            byte[] data = Encoding.UTF8.GetBytes(frame + "\0");
            stream.Write(data, 0, data.Length);
        }

        private string ReadLine()
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0) throw new EndOfStreamException();
                line.Add((byte)b);
            }
            // Trimming the carriage return lets CRLF line ends parse like LF; a closed stream
            // raises EndOfStreamException.
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        public Frame Read()
        {
            var frame = new Frame();
            // Empty lines before a command are heart-beats between frames and are skipped.
            do frame.Command = ReadLine(); while (frame.Command == "");
            string line;
            while ((line = ReadLine()) != "")
            {
                int colon = line.IndexOf(':');
                string name = line.Substring(0, colon);
                // When a header repeats, the first value wins, and escaped colons, newlines,
                // carriage returns and backslashes are restored.
                if (!frame.Headers.ContainsKey(name))
                    frame.Headers[name] = line.Substring(colon + 1).Replace("\\c", ":").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\\\", "\\");
            }
            var body = new List<byte>();
            string length;
            if (frame.Headers.TryGetValue("content-length", out length))
            {
                // One extra byte takes in the closing NUL, which is then dropped; content-length 3
                // gives a 4-byte buffer.
                byte[] buffer = new byte[int.Parse(length) + 1];
                for (int read = 0; read < buffer.Length; )
                    read += stream.Read(buffer, read, buffer.Length - read);
                body.AddRange(buffer);
                body.RemoveAt(body.Count - 1);
            }
            else
            {
                int b;
                // Without a length the body runs to the first NUL, and a closed stream (-1) also
                // ends it.
                while ((b = stream.ReadByte()) > 0)
                    body.Add((byte)b);
            }
            frame.Body = body.ToArray();
            return frame;
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
