/*
 * Copies files from the process's current directory into a folder named after the installer inside
 * the installer's directory. Each step is printed to a console window that Start opens and End
 * releases. Only the top level of the current directory is read.
 */
using System;
using System.IO;

namespace XwaInstallerLibCore
{
    class ExtractService
    {
        public ExtractService()
        {
            CurrentDirectory = Directory.GetCurrentDirectory();
            ExtractDirectory = Path.Combine(XwaSettings.GetInstallerDirectory(), XwaSettings.GetInstallerName());
        }

        public string CurrentDirectory { get; }
        public string ExtractDirectory { get; }

        public void Start()
        {
            NativeMethods.AllocConsole();
            Console.WriteLine("Extract Start");
        }

        public void End()
        {
            Console.WriteLine("Extract End");
            NativeMethods.FreeConsole();
        }

        public void CreateDirectory()
        {
            Console.WriteLine("Create directory " + ExtractDirectory);
            Directory.CreateDirectory(ExtractDirectory);
        }

        public void ExtractConfigFiles()
        {
            // Takes every file here, zips included.
            foreach (string filename in Directory.EnumerateFiles(CurrentDirectory))
            {
                Console.WriteLine("Extract " + Path.GetFileName(filename));
                CopyFile(filename);
            }
        }

        public void ExtractPackages()
        {
            foreach (string filename in Directory.EnumerateFiles(CurrentDirectory, "*.zip"))
            {
                Console.WriteLine("Extract " + Path.GetFileName(filename));
                CopyFile(filename);
            }
        }

        private void CopyFile(string filename)
        {
            // Swaps the current-directory prefix for the extract folder, e.g. cur\pkg.zip becomes
            // extract\pkg.zip. A file already there is left untouched, so ExtractConfigFiles and
            // ExtractPackages can both run without copying a zip twice.
            string destFilename = ExtractDirectory + filename.Substring(CurrentDirectory.Length);
            if (File.Exists(destFilename))
            {
                return;
            }

            _ = Directory.CreateDirectory(Path.GetDirectoryName(destFilename));
            File.Copy(filename, destFilename);
        }
    }
}
