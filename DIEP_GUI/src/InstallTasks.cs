/*
 * An installer class that installer tools discover through RunInstaller(true); Install runs the
 * base installation and then reads the rootPath parameter from the install context.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;

namespace DIEP_GUI
{
    [RunInstaller(true)]
    public class InstallTasks : Installer
    {
        private IContainer components;

        public InstallTasks()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            string targetDirectory = Context.Parameters["rootPath"];

            // Drops the last character, so "C:\App\" becomes "C:\App"; an empty value throws here.
            var targetDirectoryTrimmedSlash = targetDirectory.Remove(targetDirectory.Length - 1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
