// Stands in for the installer of the Windows service control manager, which these machines lack:
// it registers in, and removes from, the store of ServiceController the services an assembly declares.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.ServiceProcess;

namespace System.Configuration.Install
{
    public class AssemblyInstaller : Component
    {
        private const string StateKey = "AssemblyInstaller.Services";

        public AssemblyInstaller()
        {
        }

        /// <summary>
        /// The command line is ignored in this stub, whereas the real class keeps it as its
        /// CommandLine for the install context.
        /// </summary>
        public AssemblyInstaller(string path, string[] commandLine)
        {
            Path = path;
        }

        public bool UseNewContext { get; set; }

        public string Path { get; set; }

        public void Install(IDictionary stateSaver)
        {
            List<string> names = ServiceNames();
            stateSaver[StateKey] = names.ToArray();
            foreach (string name in names)
            {
                ServiceController.Register(name);
            }
        }

        public void Commit(IDictionary savedState)
        {
            if (savedState == null || !savedState.Contains(StateKey))
            {
                throw new ArgumentException("The saved state holds no record of Install.");
            }
        }

        public void Uninstall(IDictionary savedState)
        {
            foreach (string name in ServiceNames())
            {
                ServiceController.Unregister(name);
            }
        }

        private List<string> ServiceNames()
        {
            List<string> names = new List<string>();
            foreach (Type type in Assembly.LoadFrom(Path).GetExportedTypes())
            {
                RunInstallerAttribute attribute = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (attribute != null && attribute.RunInstaller)
                {
                    AddServiceNames(Activator.CreateInstance(type), names);
                }
            }
            return names;
        }

        private static void AddServiceNames(object installer, List<string> names)
        {
            PropertyInfo serviceName = installer.GetType().GetProperty("ServiceName");
            if (serviceName != null)
            {
                names.Add((string)serviceName.GetValue(installer, null));
            }
            foreach (object child in (IEnumerable)installer.GetType().GetProperty("Installers").GetValue(installer, null))
            {
                AddServiceNames(child, names);
            }
        }
    }
}
