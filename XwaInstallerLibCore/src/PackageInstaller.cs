using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// Writes the files of package zips into the install folder. Progress goes to the window's log,
    /// or to the console when there is no window. Unless backup is disabled, each file it replaces
    /// is first copied once into Backup\NameShort-yyyyMMddHHmmss, stamped with the time the
    /// installer was made, so running the same installer again keeps the first original.
    /// </summary>
    class PackageInstaller
    {
        private const int ConsoleProgressLength = 50;

        private readonly object _window;

        private readonly string _packageNameShort;

        private readonly string _installPath;

        private readonly string _backupPath;

        public PackageInstaller(object window, string packageNameShort, string installPath, bool disableBackup)
        {
            _window = window;
            _packageNameShort = packageNameShort;
            _installPath = installPath;

            if (!disableBackup)
            {
                string installerPath = XwaSettings.GetInstallerPath() ?? MainCore.PackageZipPath ?? MainCore.PackagePath;
                string installerDate = File.GetLastWriteTime(installerPath).ToString("yyyyMMddHHmmss");
                _backupPath = Path.Combine(installPath, "Backup", packageNameShort + "-" + installerDate);
            }
        }

        public bool CreateDesktopShortcuts { get; set; }

        /// <summary>
        /// The zip is found like the windows' FileExists finds it.
        /// </summary>
        public void InstallPackage(string zipName)
        {
            using (var stream = MainCore.OpenPackageFile(zipName))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // Entries without a name are folders.
                var entries = archive.Entries.Where(entry => !string.IsNullOrEmpty(entry.Name)).ToList();

                if (_window != null)
                {
                    LogAddProgress(zipName, entries.Count);
                }

                for (int index = 0; index < entries.Count; index++)
                {
                    var entry = entries[index];
                    string relativePath = entry.FullName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
                    string filePath = Path.Combine(_installPath, relativePath);

                    if (_backupPath != null && File.Exists(filePath))
                    {
                        string backupFilePath = Path.Combine(_backupPath, relativePath);
                        if (!File.Exists(backupFilePath))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(backupFilePath));
                            File.Copy(filePath, backupFilePath);
                        }
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    using (var entryStream = entry.Open())
                    using (var fileStream = File.Create(filePath))
                    {
                        Helpers.CopyStream(entryStream, fileStream);
                    }

                    if (_window == null)
                    {
                        Console.WriteLine(Helpers.CreatePercentString(index + 1, entries.Count, ConsoleProgressLength));
                    }
                    else
                    {
                        LogUpdateLastProgress(zipName, index + 1, entries.Count);
                    }
                }

                if (_window != null)
                {
                    LogRemoveLastItem();
                }
            }
        }

        // The window is held as object so that the command line runs where WPF is missing.
        private void LogAddProgress(string zipName, int count)
        {
            ((ConsoleWindow)_window).LogAddProgress(zipName, 0, count);
        }

        private void LogUpdateLastProgress(string zipName, int value, int count)
        {
            ((ConsoleWindow)_window).LogUpdateLastProgress(zipName, value, count);
        }

        private void LogRemoveLastItem()
        {
            ((ConsoleWindow)_window).LogRemoveLastItem();
        }

        /// <summary>
        /// Makes the desktop shortcut to XwingAlliance.exe when CreateDesktopShortcuts is set.
        /// </summary>
        public void Close()
        {
            if (!CreateDesktopShortcuts)
            {
                return;
            }

            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(Path.Combine(desktopPath, _packageNameShort + ".lnk"));
            shortcut.TargetPath = Path.Combine(_installPath, "XwingAlliance.exe");
            shortcut.WorkingDirectory = _installPath;
            shortcut.Save();
        }
    }
}
