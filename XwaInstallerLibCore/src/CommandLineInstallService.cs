/*
 * Runs a setup from the command line against the Package.json in the current directory. It checks
 * the target folder and the package requirements, checks the TEMP and install folders for free
 * space, picks package items by key in package-file order, and installs the matching zip files
 * with a PackageInstaller. The two fields carry the install path and the selection from the
 * selection step to the install step. Success is signalled by "1" on stdout, and errors go to
 * stderr.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// Return codes: 1 means done with nothing more to do, -1 means failure, 0 means continue.
    /// CommandLineInstallPackages must return 0 before CommandLineInstallPackagesInstall, which
    /// uses the fields it sets.
    /// </summary>
    class CommandLineInstallService
    {
        /// <summary>
        /// A relative path, so every read depends on the process's current directory.
        /// </summary>
        private const string PackageConfigFilePath = "Package.json";

        /// <summary>
        /// Latin-1 is used both for echoing the package file and for appending to install.log.
        /// </summary>
        private static readonly Encoding _encoding = Encoding.GetEncoding("iso-8859-1");


        /// <summary>
        /// Stays null until CommandLineInstallPackages gets past all its checks and has at least
        /// one key.
        /// </summary>
        private string _selectedInstallPath;

        /// <summary>
        /// Item1 is the item key, which is also the zip file name without ".zip". Item2 is the
        /// friendly name that is printed and logged.
        /// </summary>
        private List<Tuple<string, string>> _selectedPackageItems;


        public int CommandLineGetPackage()
        {
            if (File.Exists(PackageConfigFilePath))
            {
                // Prints the raw package file, and returns 1 even when the file is absent.
                Console.Write(File.ReadAllText(PackageConfigFilePath, _encoding));
            }
            return 1;
        }

        public int CommandLineListPackages()
        {
            // The package file is parsed again on every call. Nothing is cached between commands.
            var package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);

            foreach (var group in package.Groups)
            {
                foreach (var item in group.Items)
                {
                    // Keyless items are left out because they cannot be selected by key.
                    if (!string.IsNullOrEmpty(item.Key))
                    {
                        Console.WriteLine(item.Key);
                    }
                }
            }

            return 1;
        }

        public int CommandLineCheckTargetFolder(string targetFolder)
        {
            var package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);

            // Target checks come first, so requirements are only tested against a valid folder.
            if (string.IsNullOrEmpty(targetFolder) || !XwaSettings.IsXWADirectory(targetFolder) || !XwaSettings.IsXWAExeVersion202(targetFolder))
            {
                Console.Error.WriteLine("Invalid X-Wing: Alliance Destination Folder");
                return -1;
            }

            var requirementIsValid = true;
            // No early exit, so every failed requirement is reported.
            foreach (var item in package.Requirements)
            {
                if (!item.IsValid(targetFolder))
                {
                    requirementIsValid = false;
                    Console.Error.WriteLine("Requirement " + item.Name + " - " + item.Description + " FAILED");
                }
            }

            if (!requirementIsValid)
            {
                return -1;
            }

            // "1" on stdout signals success to the calling process.
            Console.WriteLine("1");
            return 1;
        }

        public int CommandLineInstallPackages(string targetFolder, string[] args)
        {
            // On success, this check already writes "1" to stdout, so a full install run prints
            // "1" here and again after installing.
            if (CommandLineCheckTargetFolder(targetFolder) == -1)
            {
                return -1;
            }

            if (CheckTempAvailableSpace() == -1)
            {
                return -1;
            }

            // Package keys start at args[3]. With no keys, the checks run but nothing is selected.
            if (args.Length <= 3)
            {
                return 1;
            }

            // Keys match case-insensitively, and duplicates collapse.
            var packageKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // For example, args ending in "Ships", "ships" and "Music" give the two keys "Ships"
            // and "Music".
            for (var i = 3; i < args.Length; i++)
            {
                packageKeys.Add(args[i]);
            }

            // Set only after every check has passed. Any earlier return leaves the previous values
            // in place.
            _selectedInstallPath = targetFolder;
            _selectedPackageItems = new List<Tuple<string, string>>();

            var package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);
            // Selection order follows the package file, not the argument order.
            foreach (var group in package.Groups)
            {
                foreach (var item in group.Items)
                {
                    if (!string.IsNullOrEmpty(item.Key) && packageKeys.Contains(item.Key))
                    {
                        string friendlyName;
                        // A group named "Mods" with an item named "Ships" gives "Mods - Ships". An
                        // unnamed group gives just "Ships".
                        if (string.IsNullOrEmpty(group.Name))
                        {
                            friendlyName = item.Name;
                        }
                        else
                        {
                            friendlyName = group.Name + " - " + item.Name;
                        }
                        _selectedPackageItems.Add(Tuple.Create(item.Key, friendlyName));
                    }
                }
            }

            return 0;
        }

        public int CommandLineInstallPackagesInstall()
        {
            if (CheckInstallAvailableSpace() == -1)
            {
                return -1;
            }

            // Re-read here only for NameShort, which is passed to the installer.
            var package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);

            // The log is written before any package is installed, so it also lists items whose zip
            // turns out to be missing.
            WriteInstalledExeLog();

            // Passes no window where the GUI passes itself, and passes false where the GUI passes
            // PackageDisableBackup. Shortcuts are always off here.
            var installer = new PackageInstaller(null, package.NameShort, _selectedInstallPath, false)
            {
                CreateDesktopShortcuts = false
            };

            for (var index = 0; index < _selectedPackageItems.Count; index++) 
            {
                var item = _selectedPackageItems[index];
                // The friendly name is printed before the zip lookup, so skipped items are still
                // listed.
                Console.WriteLine(item.Item2);
                if (!string.IsNullOrEmpty(item.Item1))
                {
                    var packageFilename = item.Item1 + ".zip";
                    // Resolved against the current directory only, unlike the GUI path, which also
                    // looks in the package archive or folder.
                    if (File.Exists(packageFilename))
                    {
                        installer.InstallPackage(packageFilename);
                    }
                }
            }
            // Prints "1" but returns 0, unlike the other commands, which return 1 after printing.
            Console.WriteLine("1");
            return 0;
        }

        private static int CheckTempAvailableSpace()
        {
            // Checks the installer's own length against the TEMP folder, not the extracted size.
            var installRequiredLength = XwaSettings.GetInstallerLength();

            var tempPath = Path.GetTempPath();
            var tempAvailableSpace = IOHelpers.GetDirectoryAvailableSpace(tempPath);
            // The comparison is strict, so required space equal to available space passes. For
            // example, 100 MB needed with 100 MB free continues.
            if (installRequiredLength > tempAvailableSpace)
            {
                var errorBuilder = new StringBuilder();
                errorBuilder.AppendLine("Not enough free space in the TEMP folder.");
                errorBuilder.Append("Required: ");
                errorBuilder.AppendLine(Helpers.StrFormatByteSize(installRequiredLength));
                errorBuilder.Append("Available: ");
                errorBuilder.AppendLine(Helpers.StrFormatByteSize(tempAvailableSpace));
                errorBuilder.Append("TEMP folder: ");
                errorBuilder.AppendLine(tempPath);
                Console.Error.WriteLine(errorBuilder.ToString());
                return -1;
            }

            return 0;
        }

        private int CheckInstallAvailableSpace()
        {
            // Sized from the selected items, so this depends on CommandLineInstallPackages having
            // filled the list.
            var installRequiredLength = XwaSettings.GetInstallerExtractedLength(_selectedPackageItems);

            // Measured at the install folder, so it reflects the free space of that folder's
            // drive.
            var installAvailableSpace = IOHelpers.GetDirectoryAvailableSpace(_selectedInstallPath);
            if (installRequiredLength > installAvailableSpace)
            {
                var errorBuilder = new StringBuilder();
                errorBuilder.AppendLine("Not enough free space in the INSTALL folder.");
                errorBuilder.Append("Required: ");
                errorBuilder.AppendLine(Helpers.StrFormatByteSize(installRequiredLength));
                errorBuilder.Append("Available: ");
                errorBuilder.AppendLine(Helpers.StrFormatByteSize(installAvailableSpace));
                errorBuilder.Append("INSTALL folder: ");
                errorBuilder.AppendLine(_selectedInstallPath);
                Console.Error.WriteLine(errorBuilder.ToString());
                return -1;
            }

            return 0;
        }


        private void WriteInstalledExeLog()
        {
            // Unlike the window's version, there is no fallback to the package zip path.
            var installerPath = XwaSettings.GetInstallerPath();
            // Without an installer path, nothing at all is written to install.log.
            if (string.IsNullOrEmpty(installerPath))
            {
                return;
            }

            // Opened in append mode. Each run adds one block: a timestamp, the installer's file
            // name, one line per selected item, then a blank line.
            using (var writer = new StreamWriter(Path.Combine(_selectedInstallPath, "install.log"), true, _encoding))
            {
                // The invariant culture keeps timestamps in one format whatever the machine's
                // regional settings.
                writer.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(Path.GetFileName(installerPath));
                foreach (var item in _selectedPackageItems)
                {
                    writer.WriteLine(item.Item2);
                }

                writer.WriteLine();
            }
        }
    }
}
