/*
 * Runs as a Windows service that, when started, builds one ESB message carrying the site id and
 * the test flag, sends it through the MQ context from configuration and writes a log line. Main
 * passes the service name and the command-line arguments to WinServiceController.State. OnStart
 * only forwards to Start, which can also be called on its own. The installer class registers the
 * service under the same Name constant.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using ElteTor.Aliexpress.Common.Utility.ESBMQ;

namespace ElteTor.Aliexpress.Common.Utility.Example
{
    /// <summary>
    /// A message service as the library's callers write one: it sends one ESB message and logs it.
    /// </summary>
    public class MessageService : ServiceBase, IServiceController
    {
        /// <summary>
        /// The exe's file name without ".exe", as the install path assumes.
        /// </summary>
        public const string Name = "MessageService";

        public MessageService()
        {
            // Set from the same constant the installer uses, so the running service and the
            // installed one share one name.
            ServiceName = Name;
        }

        public static void Main(string[] args)
        {
            WinServiceController.State<MessageService>(Name, args);
        }

        protected override void OnStart(string[] args)
        {
            Start();
        }

        public void Start()
        {
            var message = new ESBMessageModel
            {
                Event = 1,
                source = Name,
                data = new Dictionary<string, object> { { "SiteInfoID", CommonConfig.SiteInfoID }, { "IsTest", CommonConfig.IsTest } }
            };
            // The using block disposes the context as soon as the one message has been sent, so
            // each call to Start gets a context of its own.
            using (ESBMQContext mq = ESBMQContext.GetConfig())
            {
                // Besides the JSON body, the message carries a source property holding the service
                // name.
                mq.SendMQMessage(message.ToJson(), new List<PrimitiveMap> { new PrimitiveMap { name = "source", value = Name } });
            }
            Log.Write("消息服务 sent event " + message.Event + " from " + Name);
        }
    }

    [RunInstaller(true)]
    public class MessageServiceInstaller : Installer
    {
        public MessageServiceInstaller()
        {
            // With LocalSystem the installer needs no user account or password for the service.
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            // Automatic makes Windows start the service when the machine boots.
            Installers.Add(new ServiceInstaller { ServiceName = MessageService.Name, StartType = ServiceStartMode.Automatic });
        }
    }
}
