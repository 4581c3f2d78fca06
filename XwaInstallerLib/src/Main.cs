/*
 * Forwards configuration, install and progress calls unchanged to XwaInstallerLibCore.MainCore.
 * Its static constructor first hooks two domain-wide handlers: one shows unhandled exceptions in a
 * message box, and the other loads assemblies the runtime cannot find from "<name>.dll" in the
 * current working directory.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.IO;

namespace XwaInstallerLib
{ 
    public static class Main
    {
        static Main()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("UnhandledException");
            sb.AppendLine(e.ToString());
            // For a thrown object that is not an Exception, the cast gives null and an empty line
            // is appended.
            sb.AppendLine((e.ExceptionObject as Exception)?.ToString());
            System.Windows.MessageBox.Show(sb.ToString());
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Resolve requests carry a full name such as "XwaInstallerLibCore, Version=..."; only
            // the text before the first comma is kept.
            int commaIndex = args.Name.IndexOf(',');
            string assemblyName = commaIndex >= 0 ? args.Name.Substring(0, commaIndex) : args.Name;
            // The path comes from the process's current working directory, not from this
            // assembly's location.
            string assemblyLibPath = Directory.GetCurrentDirectory() + "\\" + assemblyName + ".dll";

            try
            {
                return Assembly.LoadFrom(assemblyLibPath);
            }
            catch (FileNotFoundException)
            {
                // Returning null lets the runtime report the original load failure, while other
                // exceptions from LoadFrom still propagate.
                return null;
            }
        }

        public static int Config()
        {
            return XwaInstallerLibCore.MainCore.Config();
        }

        public static void InstallStep()
        {
            XwaInstallerLibCore.MainCore.InstallStep();
        }

        /// <summary>
        /// The file name arrives from native callers as a pointer to a UTF-16 string.
        /// </summary>
        public static void ProgressPackage([MarshalAs(UnmanagedType.LPWStr)]string filename)
        {
            XwaInstallerLibCore.MainCore.ProgressPackage(filename);
        }

        public static void ProgressStop()
        {
            XwaInstallerLibCore.MainCore.ProgressStop();
        }

        public static int Install()
        {
            return XwaInstallerLibCore.MainCore.Install();
        }
    }
}
