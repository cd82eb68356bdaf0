/*
 * Tests FrmAddition, run with an argument of the form "action|assembly path|service name", against
 * the file-backed service store. TestServiceInstaller declares one service named Name, so
 * installing this test assembly through AssemblyInstaller registers that service as Stopped. Each
 * test builds the state it needs, runs the form and disposes it, then checks whether the service
 * exists or what its status is. Action 2 is expected to install a missing service and start it,
 * action 1 to uninstall an existing one, and any other action to change nothing. Dispose, which
 * xUnit calls after each test, removes the service so tests do not affect each other.
 */
extern alias Framework;

using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Xunit;

namespace EVMETOR.eShop.Addition.Tests
{
    /// <summary>
    /// AssemblyInstaller looks only at exported types carrying this attribute set to true, then
    /// walks their Installers to collect each ServiceName.
    /// </summary>
    [RunInstaller(true)]
    public class TestServiceInstaller : Framework::System.Configuration.Install.Installer
    {
        public TestServiceInstaller()
        {
            Installers.Add(new Framework::System.ServiceProcess.ServiceInstaller { ServiceName = FrmAdditionTests.Name });
        }
    }

    public class FrmAdditionTests : IDisposable
    {
        public const string Name = "AdditionTestService";
        /// <summary>
        /// A path that cannot be loaded; tests pass it where the form should not need to load the
        /// assembly.
        /// </summary>
        private const string Missing = "/nowhere/Service.exe";
        private static readonly string ServicePath = typeof(FrmAdditionTests).Assembly.Location;

        public void Dispose()
        {
            // Uninstall fails when the service is absent, so it is called only while the service
            // still exists.
            if (FrmAddition.ServiceIsExisted(Name))
            {
                new AssemblyInstaller(ServicePath, null).Uninstall(null);
            }
        }

        private static void Run(string args)
        {
            // Tests rely on the constructor acting on its argument; the form is disposed at once
            // without being shown.
            new FrmAddition(args).Dispose();
        }

        private static void InstallStopped()
        {
            new AssemblyInstaller(ServicePath, null).Install(new Hashtable());
        }

        private static ServiceControllerStatus StatusOf(string name)
        {
            // A new controller reads the status on first access to Status, so it sees what the
            // form wrote.
            using (ServiceController control = new ServiceController(name))
            {
                return control.Status;
            }
        }

        [Fact]
        public void Action2InstallsAndStartsAMissingService()
        {
            Run("2|" + ServicePath + "|" + Name);
            Assert.Equal(ServiceControllerStatus.Running, StatusOf(Name));
        }

        [Fact]
        public void Action2OnlyStartsAnInstalledStoppedService()
        {
            InstallStopped();
            // With the service already installed, the path is expected never to be loaded, so
            // Missing is enough.
            Run("2|" + Missing + "|" + Name);
            Assert.Equal(ServiceControllerStatus.Running, StatusOf(Name));
        }

        [Fact]
        public void Action1UninstallsAnInstalledService()
        {
            InstallStopped();
            Run("1|" + ServicePath + "|" + Name);
            Assert.False(FrmAddition.ServiceIsExisted(Name));
        }

        [Fact]
        public void Action1SkipsAMissingServiceAndReportsAnUnloadablePath()
        {
            // With no service installed, the path is never loaded and nothing happens; once it is
            // installed, uninstalling must load Missing, which fails with the form's error message
            // and leaves the service in place.
            Run("1|" + Missing + "|" + Name);
            Assert.False(FrmAddition.ServiceIsExisted(Name));
            InstallStopped();
            Exception error = Assert.Throws<Exception>(() => Run("1|" + Missing + "|" + Name));
            Assert.StartsWith("御载服务失败", error.Message);
            Assert.True(FrmAddition.ServiceIsExisted(Name));
        }

        [Fact]
        public void EmptyOrOtherActionChangesNothing()
        {
            InstallStopped();
            Run("");
            // Action 3 with a valid path still leaves the installed service Stopped, like the
            // empty argument.
            Run("3|" + ServicePath + "|" + Name);
            Assert.Equal(ServiceControllerStatus.Stopped, StatusOf(Name));
        }

        [Fact]
        public void ServiceIsExistedIgnoresCaseAndStartServiceStartsAStoppedService()
        {
            InstallStopped();
            // The lower-cased name checks that the lookup ignores case.
            Assert.True(FrmAddition.ServiceIsExisted(Name.ToLower()));
            FrmAddition.StartService(Name.ToLower());
            Assert.Equal(ServiceControllerStatus.Running, StatusOf(Name));
        }
    }
}
