// Stands in for the Windows service control manager, which these machines lack: each installed
// service is one file in a folder of the machine, named as the service and holding its state.
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    /// <summary>
    /// Only three values are defined here; the real enum also has StopPending, ContinuePending,
    /// PausePending and Paused.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4
    }

    public class ServiceController : Component
    {
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ServiceControl");
        private ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                {
                    status = Read(ServiceName);
                }
                return status.Value;
            }
        }

        public static ServiceController[] GetServices()
        {
            Directory.CreateDirectory(Folder);
            return Directory.GetFiles(Folder).Select(file => new ServiceController(Path.GetFileName(file))).ToArray();
        }

        public void Start()
        {
            if (Read(ServiceName) != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("Service " + ServiceName + " is already running.");
            }
            // This stub writes Running at once, whereas on Windows Start returns while the service
            // may still be StartPending.
            File.WriteAllText(FileOf(ServiceName), ServiceControllerStatus.Running.ToString());
        }

        public void Refresh()
        {
            status = null;
        }

        internal static void Register(string name)
        {
            if (Find(name) != null)
            {
                throw new InvalidOperationException("Service " + name + " already exists.");
            }
            File.WriteAllText(Path.Combine(Folder, name), ServiceControllerStatus.Stopped.ToString());
        }

        internal static void Unregister(string name)
        {
            File.Delete(FileOf(name));
        }

        private static ServiceControllerStatus Read(string name)
        {
            return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(FileOf(name)));
        }

        private static string FileOf(string name)
        {
            string found = Find(name);
            if (found == null)
            {
                throw new InvalidOperationException("Service " + name + " was not found.");
            }
            return Path.Combine(Folder, found);
        }

        private static string Find(string name)
        {
            return GetServices().Select(service => service.ServiceName).FirstOrDefault(installed => string.Equals(installed, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
