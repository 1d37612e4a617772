// Stands in for the Apache NMS client, which no registry here serves: only the interfaces and
// enums that src/ESBMQMessage.cs calls. The work is done by Apache.NMS.ActiveMQ in this folder.
using System;

namespace Apache.NMS
{
    public enum MsgDeliveryMode
    {
        Persistent
    }

    /// <summary>
    /// The number is the message priority sent to the broker (0 to 9).
    /// </summary>
    public enum MsgPriority
    {
        Normal = 4
    }

    public interface IConnectionFactory
    {
        IConnection CreateConnection();

        IConnection CreateConnection(string userName, string password);
    }

    public interface IConnection
    {
        void Start();

        void Stop();

        void Close();

        ISession CreateSession();
    }

    public interface ISession
    {
        IMessageProducer CreateProducer(IDestination destination);

        void Close();
    }

    public interface IMessageProducer : IDisposable
    {
        ITextMessage CreateTextMessage(string text);

        IBytesMessage CreateBytesMessage(byte[] body);

        void Send(IMessage message, MsgDeliveryMode deliveryMode, MsgPriority priority, TimeSpan timeToLive);
    }

    public interface IDestination
    {
    }

    public interface IPrimitiveMap
    {
        void SetString(string key, string value);
    }

    public interface IMessage
    {
        IPrimitiveMap Properties { get; }
    }

    public interface ITextMessage : IMessage
    {
    }

    public interface IBytesMessage : IMessage
    {
    }
}
