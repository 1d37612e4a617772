/*
 * Wraps an Apache NMS ActiveMQ connection, session and producer for sending persistent text or
 * byte messages with optional string properties. Start must run before CreateProducer, which needs
 * the session, and a producer must exist before either SendMQMessage. The ESBMQContext constructor
 * does both in that order. Close closes the session and stops and closes the connection. Dispose
 * disposes the producer before calling Close.
 */
using System;
using System.Collections.Generic;


using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 发送中间件消息
    /// </summary>
    public class ESBMQMessage : IDisposable
    {
        IConnectionFactory factory;

        IConnection connection;

        ISession session;

        IMessageProducer producer;

        /// <summary>
        /// 默认构造
        /// </summary>
        public ESBMQMessage()
        {
            producer = null;
            factory = null;
            connection = null;
            session = null;
        }

        /// <summary>
        /// 创建 中间件服务器  连接
        /// </summary>
        /// <param name="mq"></param>
        public ESBMQMessage(ESBMQContext mq) 
        {
            producer = null;
            factory = null;
            connection = null;
            session = null;


            // Connecting happens during construction, so a broker error surfaces to whoever
            // constructs the sender, such as the first SendMQMessage on a context.
            Start(mq.uri, mq.userName, mq.passWord);
            CreateProducer(false,mq.QueueName);
        }

        /// <summary>
        /// 建立URI 指定 ActiveMQ连接
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="uri"></param>
        public void Start(string uri,string userName, string passWord)
        {
            factory = new ConnectionFactory(uri);

            // Only an empty user name selects the anonymous CreateConnection. Null, like any other
            // value, goes to the credential overload.
            if (userName != "")
            {
                connection = factory.CreateConnection(userName, passWord);
            }
            else
            {
                connection = factory.CreateConnection();
            }
            connection.Start();
            session = connection.CreateSession();
        }
        /// <summary>
        /// 关闭，释放对象
        /// </summary>
        public void Close() 
        {
            if (session != null)
            {
                session.Close();
            }
            if (connection != null)
            {
                connection.Stop();
                connection.Close();
            }
        }
        /// <summary>
        /// 创建 发布 对象
        /// </summary>
        /// <param name="strTopicName">频道名称</param>
        /// <param name="blnTopic">队列 或 主题</param>
        /// <returns></returns>
        public void CreateProducer( bool? blnTopic= false,string strTopicName="sysevent") 
        {
            if (string.IsNullOrEmpty(strTopicName))
                strTopicName = "sysevent";//测试频道名称sysevent(所有系统调用的一个共同的名字)

            // A null blnTopic creates a producer on a queue with no name and ignores strTopicName.
            // True sends to a topic of that name, and false sends to a queue of that name.
            if (blnTopic == null)
            {
                //主题 发送队列
                producer = session.CreateProducer(new Apache.NMS.ActiveMQ.Commands.ActiveMQQueue());
            }
            else
            {
                if ((bool)blnTopic)
                {
                    //主题,发送广播
                    producer = session.CreateProducer(new Apache.NMS.ActiveMQ.Commands.ActiveMQTopic(strTopicName));
                }
                else
                {
                    ActiveMQQueue queue = new ActiveMQQueue(strTopicName);
                    //主题 发送队列
                    producer = session.CreateProducer(queue);
                }
            }
        }

        void SetPrimitiveMap(IMessage msg,List<PrimitiveMap> lstProperty)
        {
            if (lstProperty != null)
            {
                foreach (PrimitiveMap pm in lstProperty)
                {
                    // Each pair becomes a string property on the message, and a repeated name
                    // keeps the last value.
                    msg.Properties.SetString(pm.name, pm.value);
                }
            }
        }

        /// <summary>
        ///  发送文本消息
        /// </summary>
        /// <param name="strText">文本内容</param>
        public void SendMQMessage(string strText ,List<PrimitiveMap> lstProperty = null) 
        {
            // producer stays null until CreateProducer runs, so after the default constructor a
            // send throws NullReferenceException.
            ITextMessage message = producer.CreateTextMessage(strText);

            SetPrimitiveMap(message, lstProperty);

            producer.Send(message, MsgDeliveryMode.Persistent, MsgPriority.Normal, TimeSpan.MinValue);
        }
        /// <summary>
        /// 发送 二进制数据 消息
        /// </summary>
        public void SendMQMessage(Byte[] message,List<PrimitiveMap> lstProperty = null)
        {
            IBytesMessage bmessage = producer.CreateBytesMessage(message);
            SetPrimitiveMap(bmessage, lstProperty);
            producer.Send(bmessage, MsgDeliveryMode.Persistent, MsgPriority.Normal, TimeSpan.MinValue);
        }

        #region IDisposable 成员

        public void Dispose()
        {
            // The producer is disposed before Close shuts down the session and connection it
            // belongs to.
            if (producer != null)
            {
                producer.Dispose();
            }

            this.Close();//最后关闭一遍
        }

        #endregion
    }//end class ESBMQMessage
}//end ns
