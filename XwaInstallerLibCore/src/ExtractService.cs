/*
 * Copies files from the current directory into a folder named after the installer inside the
 * installer's directory. It prints each step to a console that Start allocates and End frees, so
 * Start should precede the other calls and End should follow them. Only top-level files are taken
 * and existing copies are never overwritten, so running both extract methods copies each zip once.
 */
using System;
using System.IO;

namespace XwaInstallerLibCore
{
    internal class ExtractService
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
            foreach (var filename in Directory.EnumerateFiles(CurrentDirectory))
            {
                Console.WriteLine("Extract " + Path.GetFileName(filename));
                CopyFile(filename);
            }
        }

        public void ExtractPackages()
        {
            foreach (var filename in Directory.EnumerateFiles(CurrentDirectory, "*.zip"))
            {
                Console.WriteLine("Extract " + Path.GetFileName(filename));
                CopyFile(filename);
            }
        }

        private void CopyFile(string filename)
        {
            // The current-directory prefix is swapped for ExtractDirectory, so with C:\a as the
            // current directory, C:\a\p.zip becomes ExtractDirectory followed by \p.zip.
            var destinationFilename = ExtractDirectory + filename.Substring(CurrentDirectory.Length);
            if (File.Exists(destinationFilename))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(destinationFilename));
            File.Copy(filename, destinationFilename);
        }
    }
}
