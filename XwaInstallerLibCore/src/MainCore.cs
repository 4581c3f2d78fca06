/*
 * Config reads the command line once. One of five mode words hands the work to
 * CommandLineInstallService or ExtractService and keeps the word in _mode; anything else clears
 * _mode and runs the WPF wizard, whose choices are copied into static fields. Later calls branch
 * on _mode: the progress calls do nothing outside the wizard path, and Install either finishes the
 * installpackages or extract work or shows the install console with the stored choices. The
 * progress window lives on an STA thread of its own and is only touched through its Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// The start that XwaInstallerLib.Main hands each call to. The host calls Config, then, when
    /// it returned 0, InstallStep, ProgressPackage and ProgressStop while it extracts the packages,
    /// then Install. No field is of a WPF type and the window code lives in methods of its own,
    /// so the command-line modes run where WPF cannot load.
    /// </summary>
    public static class MainCore
    {
        /// <summary>
        /// Null after Config for the wizard path; otherwise the lower-cased mode word, which later
        /// calls test instead of parsing the arguments again.
        /// </summary>
        private static string _mode;

        /// <summary>
        /// Kept so that Install continues on the same instance that Config prepared.
        /// </summary>
        private static CommandLineInstallService _commandLineInstallService;

        private static ExtractService _extractService;

        private static bool _skipReadmePage;

        /// <summary>
        /// Copied from WizardWindow by ShowWizardWindow for the ConsoleWindow in ShowInstallWindow;
        /// they keep their defaults when the wizard closed without a result.
        /// </summary>
        private static bool _isSelectedResultSet;
        private static string _selectedInstallPath;
        private static string _xwingInstallPath;
        private static string _tieFighterInstallPath;
        private static string _xwingVsTieFighterInstallPath;
        private static List<Tuple<string, string>> _selectedPackageItems;
        private static bool _logSelectedComponents;
        private static bool _createDesktopShortcuts;

        /// <summary>
        /// The busy ConsoleWindow shown while the host extracts the packages, held as object.
        /// </summary>
        private static object _progressWindow;
        private static Thread _progressThread;
        /// <summary>
        /// Raised before each update, so the first InstallStep shows step 1 and ProgressPackage
        /// repeats the current count.
        /// </summary>
        private static int _installStep;

        /// <summary>
        /// Full path of args[1] when it was an existing folder or .zip file, else null; when null,
        /// OpenPackageFile reads from the current directory.
        /// </summary>
        public static string PackagePath { get; private set; }

        public static bool HasPackagePath => !string.IsNullOrEmpty(PackagePath);

        public static string PackageZipPath { get; private set; }

        /// <summary>
        /// Nothing in this class disposes it.
        /// </summary>
        public static ZipArchive PackageArchive { get; private set; }

        public static string PackageSuggestedInstallPath { get; private set; }

        /// <summary>
        /// Opens a package file where the windows' FileExists finds it: the package archive, else
        /// the package folder, else the current directory. Returns null when it is not there.
        /// </summary>
        internal static Stream OpenPackageFile(string filename)
        {
            // Inside a zip the name is looked up in the archive only, never on disk.
            if (HasPackagePath && PackageArchive != null)
            {
                return PackageArchive.OpenEntryByName(filename);
            }

            // Example: PackagePath C:\Pkg and Package.json open C:\Pkg\Package.json; without a
            // package path the name is relative to the current directory.
            string path = HasPackagePath ? Path.Combine(PackagePath, filename) : filename;
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        public static int Config()
        {
            // args[0] is the program path, so the mode word is args[1], compared lower-cased.
            string[] args = Environment.GetCommandLineArgs();
            _mode = args.Length > 1 ? args[1].ToLowerInvariant() : string.Empty;

            switch (_mode)
            {
                // These three report at once; _mode stays set, so the progress methods ignore any
                // later calls.
                case "getpackage":
                    return new CommandLineInstallService().CommandLineGetPackage();

                case "listpackages":
                    return new CommandLineInstallService().CommandLineListPackages();

                case "checktargetfolder":
                    return new CommandLineInstallService().CommandLineCheckTargetFolder(args.Length > 2 ? args[2] : null);

                case "installpackages":
                    _commandLineInstallService = new CommandLineInstallService();
                    return _commandLineInstallService.CommandLineInstallPackages(args.Length > 2 ? args[2] : null, args);

                // Start, CreateDirectory and ExtractConfigFiles run now; ExtractPackages and End
                // wait for Install, after the host's extraction steps.
                case "extract":
                    _extractService = new ExtractService();
                    _extractService.Start();
                    _extractService.CreateDirectory();
                    _extractService.ExtractConfigFiles();
                    return 0;
            }

            _mode = null;

            // A package folder or zip, then a suggested install path.
            if (args.Length > 1 && (Directory.Exists(args[1]) || (File.Exists(args[1]) && string.Equals(Path.GetExtension(args[1]), ".zip", StringComparison.OrdinalIgnoreCase))))
            {
                // Reached only for an existing folder or .zip file; other arguments leave every
                // Package property null.
                PackagePath = Path.GetFullPath(args[1]);
                // True only in the zip case, as File.Exists gives false for a folder.
                if (File.Exists(PackagePath))
                {
                    PackageZipPath = PackagePath;
                    PackageArchive = ZipFile.OpenRead(PackagePath);
                }

                if (args.Length > 2)
                {
                    PackageSuggestedInstallPath = args[2];
                }
            }

            _skipReadmePage = args.Skip(1).Any(t => string.Equals(t, "skipreadme", StringComparison.OrdinalIgnoreCase));

            // 0 lets the host go on to the install steps; 1 means the wizard ended without a
            // result.
            return ShowWizardWindow() ? 0 : 1;
        }

        private static bool ShowWizardWindow()
        {
            // Created once per process; OnExplicitShutdown stops the closing of the wizard from
            // ending the application before the install window opens.
            if (Application.Current == null)
            {
                _ = new Application
                {
                    ShutdownMode = ShutdownMode.OnExplicitShutdown
                };
            }

            var window = new WizardWindow
            {
                SkipReadmePage = _skipReadmePage
            };
            // Blocks until the wizard closes; the outcome is read from IsSelectedResultSet, not
            // from the dialog result.
            _ = window.ShowDialog();

            if (!window.IsSelectedResultSet)
            {
                return false;
            }

            _isSelectedResultSet = true;
            _selectedInstallPath = window.SelectedInstallPath;
            _xwingInstallPath = window.XWingInstallPath;
            _tieFighterInstallPath = window.TieFighterInstallPath;
            _xwingVsTieFighterInstallPath = window.XWingVsTieFighterInstallPath;
            _selectedPackageItems = window.SelectedPackageItems;
            _logSelectedComponents = window.LogSelectedComponents;
            _createDesktopShortcuts = window.CreateDesktopShortcuts;
            return true;
        }

        public static void InstallStep()
        {
            if (_mode != null)
            {
                return;
            }

            _installStep++;
            SetProgressStep(null);
        }

        public static void ProgressPackage(string filename)
        {
            if (_mode != null)
            {
                return;
            }

            SetProgressStep(filename);
        }

        public static void ProgressStop()
        {
            if (_mode != null || _progressWindow == null)
            {
                return;
            }

            CloseProgressWindow();
        }

        /// <summary>
        /// Shows the progress window on a UI thread of its own the first time, so that it paints
        /// while the host works, then shows the step, and the length of filename when given.
        /// </summary>
        private static void SetProgressStep(string filename)
        {
            if (_progressWindow == null)
            {
                // Makes the caller wait until the new thread has stored the window, so the cast
                // below never sees null.
                var created = new ManualResetEventSlim();
                _progressThread = new Thread(() =>
                {
                    var progressWindow = new ConsoleWindow();
                    progressWindow.SetIsBusy(true);
                    progressWindow.Show();
                    _progressWindow = progressWindow;
                    created.Set();
                    // Runs this thread's message loop until CloseProgressWindow calls
                    // InvokeShutdown.
                    Dispatcher.Run();
                });
                _progressThread.SetApartmentState(ApartmentState.STA);
                _progressThread.Start();
                created.Wait();
            }

            var window = (ConsoleWindow)_progressWindow;
            int step = _installStep;
            window.Dispatcher.Invoke(() =>
            {
                if (filename == null)
                {
                    window.SetBusyStep(step);
                }
                else
                {
                    // Shows the file's size in bytes; a missing file makes FileInfo.Length throw.
                    window.SetBusyStep(step, new FileInfo(filename).Length);
                }
            });
        }

        private static void CloseProgressWindow()
        {
            var window = (ConsoleWindow)_progressWindow;
            // Close must run on the window's thread; shutting the dispatcher down ends
            // Dispatcher.Run, so Join returns.
            window.Dispatcher.Invoke(() => { window.Close(); });
            window.Dispatcher.InvokeShutdown();
            _progressThread.Join();
            _progressWindow = null;
        }

        public static int Install()
        {
            switch (_mode)
            {
                case "installpackages":
                    return _commandLineInstallService.CommandLineInstallPackagesInstall();

                case "extract":
                    _extractService.ExtractPackages();
                    _extractService.End();
                    return 0;
            }

            // Every other mode, the wizard path included, ends here with the install window.
            ShowInstallWindow();
            return 0;
        }

        private static void ShowInstallWindow()
        {
            var window = new ConsoleWindow
            {
                IsSelectedResultSet = _isSelectedResultSet,
                SelectedInstallPath = _selectedInstallPath,
                XWingInstallPath = _xwingInstallPath,
                TieFighterInstallPath = _tieFighterInstallPath,
                XWingVsTieFighterInstallPath = _xwingVsTieFighterInstallPath,
                SelectedPackageItems = _selectedPackageItems,
                LogSelectedComponents = _logSelectedComponents,
                CreateDesktopShortcuts = _createDesktopShortcuts
            };
            _ = window.ShowDialog();
        }
    }
}
