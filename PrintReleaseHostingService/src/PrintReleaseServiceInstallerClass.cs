/*
 * Registers the hosting service at install time under the same name that HostingService sets. It
 * configures the service to start automatically and to run as LocalSystem, so no user name or
 * password is stored.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace PrintReleaseHostingService
{
	[RunInstaller(true)]
	public class PrintReleaseServiceInstallerClass : Installer
	{
		private IContainer components;

		private ServiceProcessInstaller webHostingServiceProcessInstaller;

		private ServiceInstaller webHostingServiceInstaller;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// ServiceName here must match the ServiceName that HostingService sets, or the installed
		/// entry will not correspond to the running service.
		/// </summary>
		private void InitializeComponent()
		{
			this.webHostingServiceInstaller = new ServiceInstaller();
			this.webHostingServiceProcessInstaller = new ServiceProcessInstaller();
			this.webHostingServiceInstaller.DisplayName = "BITS Print Release Hosting Service";
			this.webHostingServiceInstaller.ServiceName = "BITS Print Release Hosting Service";
			this.webHostingServiceInstaller.StartType = ServiceStartMode.Automatic;
			this.webHostingServiceInstaller.AfterInstall += new InstallEventHandler(this.webHostingServiceInstaller_AfterInstall);
			this.webHostingServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
			this.webHostingServiceProcessInstaller.Password = null;
			this.webHostingServiceProcessInstaller.Username = null;
			this.webHostingServiceProcessInstaller.AfterInstall += new InstallEventHandler(this.webHostingServiceProcessInstaller_AfterInstall);
			this.Installers.AddRange(new Installer[] { this.webHostingServiceProcessInstaller, this.webHostingServiceInstaller });
		}

		public PrintReleaseServiceInstallerClass()
		{
			this.InitializeComponent();
		}

		private void webHostingServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
		}

		private void webHostingServiceProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
		}
	}
}
