/*
 * Installs, uninstalls or starts a Windows service from one argument string passed to the form's
 * constructor. The string is split on '|'. A first field of "1" uninstalls. "2" installs the
 * service if it is absent, or starts it if it is present. The second and third fields give the
 * assembly path and the service name. Each path first checks whether the service is present by
 * matching its name, ignoring case, against all installed services, then uses an AssemblyInstaller
 * on the given file, and starts through StartService, which polls the status.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration.Install;
using System.Threading;
using System.ServiceProcess;

namespace EVMETOR.eShop.Addition
{
    public class FrmAddition : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FrmAddition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(356, 118);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);

        }

        #endregion

        public FrmAddition()
        {
            InitializeComponent();
        }


        /// <summary>
        /// An empty string, or a first field other than "1" or "2", leaves the form doing nothing.
        /// For "1" or "2" the string needs at least three fields, as in "2|svc.exe|Svc"; with
        /// fewer, indexing arrStr throws. Each branch passes a new empty Hashtable as installer
        /// state.
        /// </summary>
        public FrmAddition(string strArgs)
        {
            InitializeComponent();
            if (strArgs != "")
            {
                string[] arrStr = strArgs.Split(new char[] { '|' });
                if (arrStr[0] == "1")//卸载服务
                {
                    Hashtable hashtable = new Hashtable();
                    UnInstallService(hashtable, arrStr[1], arrStr[2]);
                }
                else if (arrStr[0] == "2")//安装或启动服务
                {
                    Hashtable hashtable = new Hashtable();
                    installService(hashtable, arrStr[1], arrStr[2]);
                }
            }
        }


        /// <summary>
        /// 判断某个服务是否已经安装
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool ServiceIsExisted(string serviceName)
        {
            //对系统已安装的服务进行枚举
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // Both names are upper-cased, so "svc" matches "Svc"; a null serviceName throws
                // here.
                if (s.ServiceName.ToUpper().Equals(serviceName.ToUpper()))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// 卸载服务
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="serviceName"></param>
        private static void UnInstallService(IDictionary stateSaver, string filePath, string serviceName)
        {
            AssemblyInstaller installer = new AssemblyInstaller();

            try
            {
                // Uninstall runs only when the service is found, and it removes whatever the
                // assembly at filePath installs; otherwise the installer is just disposed.
                if (ServiceIsExisted(serviceName))
                {
                    installer.UseNewContext = true;
                    installer.Path = filePath;
                    installer.Uninstall(null);
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only the original message text, not the original
                // exception object.
                throw new Exception("御载服务失败\n" + ex.Message);
            }
            finally
            {
                installer.Dispose();
                // Disposal and the forced collections run whether the uninstall succeeded, was
                // skipped or threw.
                GC.Collect();
                GC.Collect(1);
            }
        }

        /// <summary>
        /// 安装服务
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="serviceName"></param>
        private static void installService(IDictionary stateSaver, string filePath, string serviceName)
        {
            try
            {
                // An absent service is installed and then started; a present one is started only
                // when it is neither Running nor StartPending.
                if (!ServiceIsExisted(serviceName))
                {
                    InstallWinService(stateSaver, filePath, serviceName);
                }
                else
                {
                    ServiceController control = new ServiceController(serviceName);
                    try
                    {
                        // Errors from starting an existing service, including a StartService
                        // timeout, are swallowed here and do not reach the outer catch.
                        if (control.Status != ServiceControllerStatus.Running && control.Status != ServiceControllerStatus.StartPending)
                        {
                            control.Start();
                            StartService(serviceName);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        control.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                // An exception from the presence check, from creating the controller or from the
                // first install attempt leads to one more install; an error from this call goes to
                // the caller.
                InstallWinService(stateSaver, filePath, serviceName);
            }
        }

        /// <summary>
        /// 安装服务
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="serviceName"></param>
        private static void InstallWinService(IDictionary stateSaver, string filePath, string serviceName)
        {
            using (AssemblyInstaller installer = new AssemblyInstaller(filePath, null))
            {
                installer.UseNewContext = true;
                installer.Path = filePath;

                // Install and Commit share stateSaver, so Commit reads the state that Install
                // recorded.
                installer.Install(stateSaver);
                installer.Commit(stateSaver);

                installer.Dispose();
            }

            // Waits a fixed 3 s after committing before opening a controller on the new service
            // name.
            Thread.Sleep(3000);
            using (ServiceController control = new ServiceController(serviceName))
            {
                try
                {
                    // A failed direct start is ignored; StartService below checks the status again
                    // and either returns or polls until Running.
                    control.Start();
                }
                catch (Exception)
                {
                }
                finally
                {
                    control.Dispose();
                }

                //启动服务
                StartService(serviceName);
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        public static void StartService(string serviceName)
        {
            // An unknown service name makes the method return without doing anything.
            if (ServiceIsExisted(serviceName))
            {
                ServiceController control = new ServiceController(serviceName);
                try
                {
                    // A service that is already Running or StartPending is left alone, so the
                    // method returns at once.
                    if (control.Status != ServiceControllerStatus.Running && control.Status != ServiceControllerStatus.StartPending)
                    {
                        control.Start();

                        // Polls once a second for at most 60 passes, about 60 s. On the last pass
                        // the timeout exception is thrown to the caller, as are start errors.
                        for (int i = 0; i < 60; i++)
                        {
                            control.Refresh();
                            Thread.Sleep(1000);
                            if (control.Status == ServiceControllerStatus.Running)
                            {
                                break;
                            }

                            if (i == 59)
                            {
                                throw new Exception("服务启动失败，处理超时！");
                            }
                        }
                    }
                }
                finally
                {
                    // The controller is disposed on every exit, including the timeout throw.
                    control.Dispose();
                }
            }
        }
    }
}
