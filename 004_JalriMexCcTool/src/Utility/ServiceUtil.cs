/*
 * Wraps one Windows service, named at construction, for status queries, start, stop, restart,
 * start-mode changes and uninstall. The constructor sets the shared controller field to null when
 * no installed service has that name or the lookup fails. In that case the start and stop methods
 * fail inside their catch blocks and return false. RestartService chains StopService and
 * StartService, and relies on StartService to wait out a pending stop. The start mode is read from
 * the registry but written by launching sc.exe, and uninstall goes through the installer
 * framework.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 操作系统服务
    /// </summary>
    public class ServiceUtil
    {
        private readonly string _ServiceName;
        /// <summary>
        /// Shared by GetStatus, StartService and StopService. It is null when the service was not
        /// found, and GetStatus replaces it with a fresh controller on each call.
        /// </summary>
        public ServiceController sc;

        public ServiceUtil(string ServiceName)
        {
            _ServiceName = ServiceName;
            sc = new ServiceController(ServiceName);

            try
            {
                // GetServices lists the installed services; a name with no match, or an exception
                // from the lookup, leaves sc null.
                if (ServiceController.GetServices().FirstOrDefault(t => t.ServiceName == ServiceName) == null)
                    sc = null;
            }
            catch (Exception)
            {
                sc = null;
            }
        }

        //状态ServiceControllerStatus:Stopped 正常状态 (已经停止的服务)
        //StartPending 等待启动状态

        //PausePending等待暂停的状态

        //ContinuePending正在恢复暂停的状态

        //StopPending停止挂起的状态    (正在停止的服务)

        //Paused暂停状态,             已暂停的服务

        //Running正在运行的状态  (运行状态的服务)
        /// <summary>
        /// 服务状态
        /// </summary>
        public ServiceControllerStatus GetStatus()
        {
            // A new controller is created on every call, so the status is current rather than
            // cached, and a null sc is replaced by a live controller.
            sc = new ServiceController(_ServiceName);
            return sc.Status;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public bool StartService()
        {
            try
            {
                // Refresh drops the status cached before a Stop (RestartService). StopPending is
                // included so a service that is still stopping is started once it has stopped.
                // Running or any other state is left untouched and still returns true.
                sc.Refresh();
                if (sc.Status.Equals(ServiceControllerStatus.Stopped) ||
                    sc.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    // For a StopPending service this blocks up to 30 seconds until it reports
                    // Stopped; a timeout throws and the catch returns false.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    sc.Start();
                    // Waits up to 30 seconds for Running; a service that fails to start times out
                    // and gives false.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    sc.Refresh();
                }
            }
            catch (Exception e)
            {
                Log.Info("StartService=>Exception=>" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 禁用服务
        /// </summary>
        public bool StopService() //关闭服务
        {
            try
            {
                // Stop is requested without waiting, so the service may still be StopPending when
                // this returns true; a service that is already stopped returns false.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 重启服务
        /// </summary>
        public bool RestartService() //重启服务
        {
            // A service that is already stopped makes StopService return false, so restart returns
            // false without starting it.
            if (StopService())
            {
                if (StartService())
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// 获取服务启动状态
        /// </summary>
        public int GetServiceStartMode()
        {
            int mode = 0;
            try
            {
                // Reads the Start value of the service's registry key. A missing key makes
                // OpenSubKey yield null, so GetValue throws and 0 is returned, as it is for any
                // other failure.
                var sub = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\" +
                                                                           _ServiceName);
                mode = Convert.ToInt32(sub.GetValue("Start"));
                sub.Close();
            }
            catch (Exception)
            {
                return 0;
            }

            return mode;
        }

        /// <summary>
        /// 设置系统服务的启动方式
        /// </summary>
        /// <param name="mode">模式</param>
        /// <returns></returns>
        public bool SetServiceStartMode(int mode)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.FileName = "sc.exe";
                info.CreateNoWindow = false;
                info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                // Any mode other than 1 to 4, including 0, maps to "boot".
                string modestr = "boot";
                switch (mode)
                {
                    case 1:
                        modestr = "system";
                        break;
                    case 2:
                        modestr = "auto";
                        break;
                    case 3:
                        modestr = "demand";
                        break;
                    case 4:
                        modestr = "disabled";
                        break;
                }

                // Quotes are stripped from the name so it stays one quoted argument; for example,
                // mode 3 and service Foo give config "Foo" start= demand.
                info.Arguments = "config \"" + _ServiceName.Replace("\"", string.Empty) + "\" start= " + modestr;
                // True means only that sc.exe was launched; its exit code is neither waited for
                // nor checked.
                System.Diagnostics.Process.Start(info);
                return true;
            }
            catch (Exception e)
            {
                Log.Info("SetServiceStartMode=>Exception=>" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 卸载系统服务
        /// </summary>
        /// <returns></returns>
        public bool UninstallService()
        {
            try
            {
                TransactedInstaller ti = new TransactedInstaller();
                ServiceInstaller mi = new ServiceInstaller();
                // The ServiceInstaller only needs the service name to uninstall; Uninstall gets a
                // null saved state, and any failure returns false.
                ti.Installers.Add(mi);
                mi.ServiceName = _ServiceName;
                ti.Uninstall(null);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
