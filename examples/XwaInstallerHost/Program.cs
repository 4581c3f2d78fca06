using System;
using System.IO;

namespace XwaInstallerHost
{
    /// <summary>
    /// Does the part of the native installer program that loads XwaInstallerLib, and no more. It
    /// is started in the folder that holds Package.json and the component zips; its command line
    /// is the one the library reads.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main()
        {
            int result = XwaInstallerLib.Main.Config();
            if (result != 0)
            {
                return result;
            }

            // The zips are already in the current directory, so there is one step to report.
            XwaInstallerLib.Main.InstallStep();
            foreach (string path in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.zip"))
            {
                XwaInstallerLib.Main.ProgressPackage(path);
            }

            XwaInstallerLib.Main.ProgressStop();
            return XwaInstallerLib.Main.Install();
        }
    }
}
