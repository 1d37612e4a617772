using System;
using System.Collections.Generic;
using System.Text;
using ElteTor.Aliexpress.Common.Utility.ESBMQ;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    public class ESBMQTests
    {
        [Fact]
        public void SendsTextAndBytesMessagesToTheConfiguredQueue()
        {
            string run = Guid.NewGuid().ToString("N");
            using (var subscriber = new StompSubscriber("127.0.0.1", 61613, "/queue/ElteTor.Tests", "run = '" + run + "'"))
            {
                using (ESBMQContext mq = ESBMQContext.GetConfig())
                {
                    // The colon in "a:b" checks that a header value passes through to the broker
                    // and back unchanged.
                    mq.SendMQMessage("消息 text", new List<PrimitiveMap>
                    {
                        new PrimitiveMap { name = "run", value = run },
                        new PrimitiveMap { name = "kind", value = "a:b" }
                    });
                    mq.SendMQMessage(new byte[] { 0, 1, 2, 255 }, new List<PrimitiveMap> { new PrimitiveMap { name = "run", value = run } });
                }

                var text = subscriber.Read();
                var bytes = subscriber.Read();
                Assert.Equal("消息 text", Encoding.UTF8.GetString(text.Body));
                Assert.Equal("a:b", text.Headers["kind"]);
                Assert.Equal("true", text.Headers["persistent"]);
                // The text message carries no content-length header, while the bytes message
                // carries one with its length of 4.
                Assert.False(text.Headers.ContainsKey("content-length"));
                Assert.Equal(new byte[] { 0, 1, 2, 255 }, bytes.Body);
                Assert.Equal("4", bytes.Headers["content-length"]);
            }
        }

        [Fact]
        public void MessageStartedWithAUserPublishesToATopic()
        {
            string run = Guid.NewGuid().ToString("N");
            // The subscriber must exist before the send, because a topic message that reaches no
            // subscriber is not kept.
            using (var subscriber = new StompSubscriber("127.0.0.1", 61613, "/topic/ElteTor.Tests", "run = '" + run + "'"))
            {
                using (var message = new ESBMQMessage())
                {
                    message.Start("tcp://127.0.0.1:61613", "user", "secret");
                    // Passing true makes the producer publish to the topic named ElteTor.Tests,
                    // which the subscriber above listens to.
                    message.CreateProducer(true, "ElteTor.Tests");
                    message.SendMQMessage("topic text", new List<PrimitiveMap> { new PrimitiveMap { name = "run", value = run } });
                }

                Assert.Equal("topic text", Encoding.UTF8.GetString(subscriber.Read().Body));
            }
        }
    }
}
