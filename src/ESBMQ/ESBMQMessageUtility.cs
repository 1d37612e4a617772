/*
 * Adds extension methods for sending through an ESBMQContext and for reading broker messages
 * posted to a web request. Sending creates the context's ESBMQMessage on first use, which opens
 * the connection and producer, and reuses it afterwards. Receiving reads the whole request body as
 * text and passes it to ESBMessageModel to parse a single entity, an array or the full envelope
 * with typed data. Each receive overload without an out parameter calls its out twin and drops the
 * raw text. Every receive overload returns null for an empty body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace ElteTor.Aliexpress.Common.Utility.ESBMQ
{
    public static class ESBMQMessageUtility
    {
        #region  function send mq message
        public static void SendMQMessage(this ESBMQContext mq,string strText, List<PrimitiveMap> lstProperty = null)
        {
            // The sender is stored on the context so that later sends reuse its connection and the
            // context's Dispose can close it.
            if (null == mq.MQMessage)
                mq.MQMessage = new ESBMQMessage(mq);

            mq.MQMessage.SendMQMessage(strText, lstProperty);
        }

        public static void SendMQMessage(this ESBMQContext mq,Byte[] message, List<PrimitiveMap> lstProperty = null)
        {
            if (null == mq.MQMessage)
                mq.MQMessage = new ESBMQMessage(mq);

            mq.MQMessage.SendMQMessage(message, lstProperty);
        }
        #endregion

        #region  function receive mq message
        /// <summary>
        /// 读取 中间件 传来的数据
        /// </summary>
        public static string ReceiverESBMessage(this HttpRequest rq)
        {
            // StreamReader(Stream) decodes as UTF-8 unless a byte order mark says otherwise, and
            // reads from the stream's current position to its end.
            StreamReader dataStream = new StreamReader(rq.InputStream);
            return dataStream.ReadToEnd();
        }

        /// <summary>
        /// 读取 中间件 传来的 数据对象 普通commonModel
        /// </summary>
        public static T ReceiverESBUserEntity<T>(this HttpRequest rq, string customDateTimeFormat = null)
            where T : class, new()
        {
            string receiverContent = "";
            return rq.ReceiverESBUserEntity<T>(out receiverContent, customDateTimeFormat);
        }

        /// <summary>
        /// 读取 中间件 传来的 数据对象 普通commonModel
        /// </summary>
        public static T ReceiverESBUserEntity<T>(this HttpRequest rq, out string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            // The raw body comes back through receiverContent even when parsing fails and null is
            // returned, since the parse helpers log and swallow errors.
            receiverContent = rq.ReceiverESBMessage();
            if (string.IsNullOrEmpty(receiverContent))
                return null;
            else
                return ESBMessageModel.GetUserEntity<T>(receiverContent, customDateTimeFormat);
        }

        /// <summary>
        /// 读取 中间件 传来的 数据对象 Array commonModel
        /// </summary>
        public static T[] ReceiverESBUserEntityArray<T>(this HttpRequest rq, string customDateTimeFormat = null)
            where T : class, new()
        {
            string receiverContent = "";
            return rq.ReceiverESBUserEntityArray<T>(out receiverContent, customDateTimeFormat);
        }

        /// <summary>
        /// 读取 中间件 传来的 数据对象 Array commonModel
        /// </summary>
        public static T[] ReceiverESBUserEntityArray<T>(this HttpRequest rq, out string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            receiverContent = rq.ReceiverESBMessage();
            if (string.IsNullOrEmpty(receiverContent))
                return null;

            // Also returns null when the envelope or the array fails to parse, as that failure is
            // logged inside ESBMessageModel.
            return ESBMessageModel.GetUserEntityArray<T>(receiverContent, customDateTimeFormat);

        }

        /// <summary>
        /// 读取 中间件 传来的 中间件基本对象
        /// </summary>
        public static ESBMessageModel ReceiverESBMessgeModel<T>(this HttpRequest rq, string customDateTimeFormat = null)
            where T : class, new()
        {
            string receiverContent = "";
            return rq.ReceiverESBMessgeModel<T>(out receiverContent, customDateTimeFormat);
        }

        /// <summary>
        /// 读取 中间件 传来的 中间件基本对象
        /// </summary>
        public static ESBMessageModel ReceiverESBMessgeModel<T>(this HttpRequest rq, out string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            receiverContent = rq.ReceiverESBMessage();

            if (string.IsNullOrEmpty(receiverContent))
                return null;

            // Returns the whole envelope with source, scope and Event kept, and data replaced by a
            // T parsed from it.
            return ESBMessageModel.GetMessageModel<T>(receiverContent, customDateTimeFormat);


        }

        /// <summary>
        /// 读取 中间件 传来的 中间件基本对象
        /// </summary>
        public static ESBMessageModel ReceiverESBMessgeArrayModel<T>(this HttpRequest rq, string customDateTimeFormat = null)
            where T : class, new()
        {
            string receiverContent = "";
            return rq.ReceiverESBMessgeArrayModel<T>(out receiverContent, customDateTimeFormat);
        }

        /// <summary>
        /// 读取 中间件 传来的 中间件基本对象
        /// </summary>
        public static ESBMessageModel ReceiverESBMessgeArrayModel<T>(this HttpRequest rq, out string receiverContent, string customDateTimeFormat = null)
            where T : class, new()
        {
            receiverContent = rq.ReceiverESBMessage();

            if (string.IsNullOrEmpty(receiverContent))
                return null;

            // Same envelope, but data holds a T[] parsed from a JSON array.
            return ESBMessageModel.GetMessageModelArray<T>(receiverContent, customDateTimeFormat);
        }

        #endregion
    }
}
