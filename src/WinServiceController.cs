/*
 * Dispatches a Windows service executable on its first command-line argument. The argument can
 * install, uninstall or start the service from the console. With no arguments, a new T is handed
 * to the Service Control Manager through ServiceBase.Run. Installation and removal call
 * ManagedInstallerClass.InstallHelper on the running executable, and ServiceIsExisted finds the
 * service by name among the installed services. Exceptions from each branch are caught and written
 * to Log.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;

namespace ElteTor.Aliexpress.Common.Utility
{
    public class WinServiceController
    {
        /// <summary>
        /// ServiceName is used only to test whether the service is installed. The service started
        /// after installation is named from the executable's file name instead.
        /// </summary>
        public static void State<T>(string ServiceName,string[] args)
            where T: ServiceBase,IServiceController,new()
        {
            string svcName = AppDomain.CurrentDomain.FriendlyName;
            if (args.Length > 0)
            {
                // The argument is lowercased, so "-I" works like "-i". An unrecognised first
                // argument falls through every branch and does nothing.
                string cmd = args[0].ToLower();

                try
                {
                    if (cmd == "-install" || cmd == "-i")
                    {
                        if (null == ServiceIsExisted(ServiceName))
                        {
                            string fileName = AppDomain.CurrentDomain.BaseDirectory + svcName;//安装成windows服务－完整的文件地址
                            ManagedInstallerClass.InstallHelper(new string[] { fileName });//中间是可执行文件的程序完整地址，为参数
                            // Example: an executable named "Sync.exe" gives the service name
                            // "Sync".
                            ServiceController control = new ServiceController(svcName.Substring(0, svcName.Length - 4));//服务名称去处最后四个字符（于.exe）
                            control.Start();//启动服务
                        }
                        else
                        {
                            Log.Write("服务已经安装！无需再安装！");
                        }
                    }
                    else if (cmd == "-uninstall" || cmd == "-u")
                    {
                        ServiceController control = ServiceIsExisted(ServiceName);

                        if (null != control)
                        {
                            // A running service is stopped before removal. WaitForStatus is given
                            // no timeout, so it blocks until the service reports Stopped.
                            if (control.Status != ServiceControllerStatus.Stopped)
                            {
                                control.Stop();
                                control.WaitForStatus(ServiceControllerStatus.Stopped);
                            }

                            string fileName = AppDomain.CurrentDomain.BaseDirectory + svcName;
                            // The "/u" argument makes InstallHelper uninstall the assembly instead
                            // of installing it.
                            ManagedInstallerClass.InstallHelper(new string[] { "/u", fileName });
                        }
                        else
                        {
                            Log.Write("服务未安装！不能卸载不存在的服务！");
                        }
                    }
                    else if (cmd == "-start" || cmd == "-s")
                    {
                        Log.Write("消息服务启动开始");
                        // Kept outside the try so that a partially started instance can be stopped
                        // on failure; the exception is then logged by the outer catch.
                        T svc = null;
                        try
                        {
                            svc = new T();
                            // The service runs inside this console process, not under the Service
                            // Control Manager, and State returns once Start returns.
                            svc.Start();
                        }
                        catch
                        {
                            if (null != svc)
                            {
                                svc.Stop();
                            }
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.Message + ex.StackTrace);
                    Log.Write("消息服务异常结束");
                }
            }
            else
            {
                try
                {
                    // This path is taken when the executable is launched with no arguments, which
                    // is how the Service Control Manager runs it.
                    ServiceBase.Run(new T());
                }
                catch (Exception ex)
                {
                    Log.Write(ex.Message + ex.StackTrace);
                    Log.Write("消息服务异常结束"); 
                }
            }
        }

        /// <summary>
        /// 判断某个Windows服务是否存在
        /// </summary>
        /// <param name="svcName">服务名称</param>
        /// <returns></returns>
        private static ServiceController ServiceIsExisted(string svcName)
        {
            // Scans every installed service and compares ServiceName exactly, so the match is
            // case-sensitive. It returns null when nothing matches.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                if (s.ServiceName == svcName) return s;
            }
            return null;
        }
       

    }
}
