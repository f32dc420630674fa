/*
 * Deletes the application's local data folder from every user profile once uninstall has finished.
 * The constructor subscribes a handler to AfterUninstall; the handler lists each folder under the
 * system drive's Users directory and removes that profile's AppData\Local subfolder with its
 * contents. The constructor also records whether the process is 32-bit on 64-bit Windows.
 */
using System;
using System.IO;
using System.Security.AccessControl;

namespace Software_Launcher_InstallHelper
{
    [System.ComponentModel.RunInstaller(true)]
    public class InstallerHelper : System.Configuration.Install.Installer
    {
        bool isX64;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        public InstallerHelper()
        {
            InitializeComponent();
            // Subscribing here means cleanup runs only after the base uninstall steps complete.
            this.AfterUninstall += InstallerHelper_AfterUninstall;
            // That variable is set only for a 32-bit process under WOW64.
            isX64 = !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
        }

        private void InstallerHelper_AfterUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            string strPath = Environment.ExpandEnvironmentVariables("%SystemDrive%") + "\\Users";
            DirectoryInfo TopDirectory = new DirectoryInfo(strPath);

            DirectoryInfo[] Lev1Dirs = TopDirectory.GetDirectories();
            foreach (DirectoryInfo Lev1Dir in Lev1Dirs)
            {
                // Folders under Users that aren't profiles simply fail the existence check below.
                string strLev1Dir = Lev1Dir.FullName + "\\AppData\\Local\\Quavilor\\Software Launcher";
                // A profile whose folder can't be deleted, such as one holding a locked file, is
                // passed over so that the other profiles are still cleaned and the uninstall goes on.
                try
                {
                    if (Directory.Exists(strLev1Dir))
                        Directory.Delete(strLev1Dir, true);
                }
                catch { }
            }
        }
    }
}
