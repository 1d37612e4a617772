/*
 * Holds the broker URI, credentials and queue name, and owns the ESBMQMessage sender built from
 * them. Values come from the constructor or from GetConfig, which reads appSettings keys. Dispose
 * closes the sender if one was created.
 */
using System;
using System.Configuration;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 中间品连接配置
    /// </summary>
    public class ESBMQContext : IDisposable
    {
        protected ESBMQMessage emq = null;

        public ESBMQContext()
        { }

        public ESBMQContext(string uri, string userName, string passWord, string queueName = "sysevent")
        {
            _uri = uri;
            _userName = userName;
            _passWord = passWord;
            _queueName = queueName;
        }

        /// <summary>
        /// A missing key yields null. A null QueueName makes CreateProducer fall back to
        /// "sysevent", and a null user name is not "", so Start still uses the credential overload.
        /// </summary>
        public static ESBMQContext GetConfig(string conAppSetURIKey = "ESBMQURL", string conAppSetUserNameKey = "ESBMQUSER", string conAppSetPassWordKey = "ESBMQPWORD",string queueNameKey="QUEUENAME")
        {
            return new ESBMQContext()
            {
                uri = ConfigurationManager.AppSettings[conAppSetURIKey],
                userName = ConfigurationManager.AppSettings[conAppSetUserNameKey],
                passWord = ConfigurationManager.AppSettings[conAppSetPassWordKey],
                QueueName = ConfigurationManager.AppSettings[queueNameKey]
            };
        }

        public ESBMQMessage MQMessage
        {
            get { return emq; }
            set { emq = value; }
        }

        #region 属性
        private string _uri = string.Empty;
        public string uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

        private string _userName = string.Empty;
        public string userName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private string _passWord = string.Empty;
        public string passWord
        {
            get { return _passWord; }
            set { _passWord = value; }
        }

        private string _queueName = string.Empty;
        public string QueueName
        {
            get { return _queueName; }
            set { _queueName = value; }
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            // Only Close is called, and MQMessage keeps the closed sender. A send through this
            // context after Dispose therefore does not open a new connection.
            if (emq != null)
                emq.Close();
        }

        #endregion
    }
}
