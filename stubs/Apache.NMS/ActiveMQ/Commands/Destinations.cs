// Stands in for the Apache NMS client's ActiveMQ destinations: a queue or a topic by name, sent
// to the broker as the STOMP destination /queue/NAME or /topic/NAME.
namespace Apache.NMS.ActiveMQ.Commands
{
    public class ActiveMQQueue : IDestination
    {
        internal readonly string Name;

        public ActiveMQQueue()
        {
        }

        public ActiveMQQueue(string name)
        {
            Name = name;
        }
    }

    public class ActiveMQTopic : IDestination
    {
        internal readonly string Name;

        public ActiveMQTopic(string name)
        {
            Name = name;
        }
    }
}
