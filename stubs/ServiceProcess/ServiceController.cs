// Stand-in for the Windows service list (System.ServiceProcess.ServiceController), compiled into
// JalriMex.AI so that FrmMain's ServiceController resolves to it: Mono's GetServices is not
// implemented. Only the members the component uses. The running services are the ones named in
// the setting (environment variable) WINDOWS_SERVICES, comma separated, e.g. "Apache2.4", the web
// service that the AI engine at ai_host runs under.
using System;
using System.Linq;

namespace System.ServiceProcess
{
    internal class ServiceController
    {
        public const string Setting = "WINDOWS_SERVICES";

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status => ServiceControllerStatus.Running;

        /// <summary>The status above is read each time: nothing is cached to refresh.</summary>
        public void Refresh()
        {
        }

        public static ServiceController[] GetServices()
        {
            return (Environment.GetEnvironmentVariable(Setting) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => new ServiceController { ServiceName = t.Trim() }).ToArray();
        }
    }
}
