/*
 * Installer window that loads its package settings from Package.json, optionally swaps in wizard
 * artwork from bitmap files, and, once loaded with a selection set, installs each selected package
 * zip while listing progress in a scrolling log. Worker threads write the log through the Log*
 * methods, which marshal onto the UI thread with Dispatcher.Invoke. Closing is blocked from the
 * start of installation until the installer is closed, after which the wizard moves to its
 * completed page. Plain-text records of each run are appended next to the installer and in the
 * install folder.
 */
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace XwaInstallerLibCore
{
    public partial class ConsoleWindow : Window
    {
        /// <summary>
        /// Single-byte Latin-1 encoding used by both appended log files.
        /// </summary>
        private static readonly System.Text.Encoding _encoding = System.Text.Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Relative paths, so File.Exists and the JSON read look them up in the process's current
        /// directory.
        /// </summary>
        const string ModernHeaderImageFilePath = "modern-header.bmp";
        const string ModernWizardImageFilePath = "modern-wizard.bmp";
        const string PackageConfigFilePath = "Package.json";

        /// <summary>
        /// Set while installing; Window_Closing cancels any close while it is true.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Holds log entries as UI elements (TextBlock for text, DockPanel for progress), so it may
        /// change only on the UI thread; the Log* methods ensure that.
        /// </summary>
        public ObservableCollection<object> Log { get; } = new ObservableCollection<object>();

        public ConsoleWindow()
        {
            // Package settings must load before the wizard setup and the title, which read
            // PackageEnableRelaunch, PackageName, PackageVersion and PackageGuiText.
            InitializeComponent();
            SetPackageProperties();
            LoadModernWizardImageResource();
            InitWizard();
            Title = PackageName + " " + PackageVersion + " " + PackageGuiText.SetupText;
            DataContext = this;
            Log.CollectionChanged += Log_CollectionChanged;
        }

        /// <summary>
        /// Window_Loaded installs nothing unless this is true; the selection properties below are
        /// read there, so they must be set before the window loads.
        /// </summary>
        public bool IsSelectedResultSet { get; set; }
        public string SelectedInstallPath { get; set; }
        public string XWingInstallPath { get; set; }
        public string TieFighterInstallPath { get; set; }
        public string XWingVsTieFighterInstallPath { get; set; }
        /// <summary>
        /// Item1 is a package path without the .zip extension (empty means nothing to install);
        /// Item2 is the display name written to the log and log files.
        /// </summary>
        public List<Tuple<string, string>> SelectedPackageItems { get; set; }
        public bool LogSelectedComponents { get; set; }
        public bool CreateDesktopShortcuts { get; set; }
        public bool ValidateXWingDirectory { get; set; }
        public bool ValidateTieFighterDirectory { get; set; }
        public bool ValidateXWingVsTieFighterDirectory { get; set; }
        public bool PackageDisableBackup { get; set; }
        public bool PackageEnableRelaunch { get; set; }
        public bool PackageRemoveTitlePage { get; set; }
        public bool PackageRemoveLicensePage { get; set; }
        public bool PackageRemoveInformationPage { get; set; }

        public string PackageCompany { get; set; }
        public string PackageName { get; set; }
        public string PackageNameShort { get; set; }
        public string PackageTitle { get; set; }
        public string PackageTitleCompleted { get; set; }
        public string PackageVersion { get; set; }
        public string PackageVersionDate { get; set; }
        public SetupGuiText PackageGuiText { get; set; }

        private void SetPackageProperties()
        {
            // A missing Package.json throws here, and the window is not built.
            SetupPackage package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);

            ValidateXWingDirectory = package.ValidateXWingDirectory;
            ValidateTieFighterDirectory = package.ValidateTieFighterDirectory;
            ValidateXWingVsTieFighterDirectory = package.ValidateXWingVsTieFighterDirectory;
            PackageDisableBackup = package.DisableBackup;
            PackageEnableRelaunch = package.EnableRelaunch;
            PackageRemoveTitlePage = package.RemoveTitlePage;
            PackageRemoveLicensePage = package.RemoveLicensePage;
            PackageRemoveInformationPage = package.RemoveInformationPage;
            PackageCompany = package.Company;
            PackageName = package.Name;
            PackageNameShort = package.NameShort;
            PackageTitle = package.Title;
            PackageTitleCompleted = package.TitleCompleted;
            PackageVersion = package.Version;
            PackageVersionDate = package.VersionDate;
            PackageGuiText = package.GuiText;
        }

        /// <summary>
        /// Each block runs only if its bitmap exists; otherwise the brushes keep what the window's
        /// resources define. The wizard image feeds two brushes, the header image one.
        /// </summary>
        private void LoadModernWizardImageResource()
        {
            if (File.Exists(ModernWizardImageFilePath))
            {
                // Left & Right Top
                ImageBrush modernwizardimage2 = Resources["modernwizardimage2"] as ImageBrush;
                BitmapImage modernwizardimage2BitmapImage = new BitmapImage(new Uri(ModernWizardImageFilePath, UriKind.Relative));
                modernwizardimage2.ImageSource = modernwizardimage2BitmapImage;
                modernwizardimage2.ImageSource.Freeze();
                // Viewport is set before the brush is frozen, since a frozen brush can no longer
                // be changed.
                modernwizardimage2.Viewport = new Rect(0, 0, modernwizardimage2BitmapImage.PixelWidth, modernwizardimage2BitmapImage.PixelHeight);
                modernwizardimage2.Freeze();
            }

            if (File.Exists(ModernHeaderImageFilePath))
            {
                // Header
                VisualBrush modernVisualBrush = Resources["modernwizardimage"] as VisualBrush;
                // The visual brush's StackPanel is expected to hold the header canvas at index 0
                // and the wizard canvas at index 1.
                StackPanel modernStackPanel = modernVisualBrush.Visual as StackPanel;
                if (modernStackPanel.Children[0] is Canvas modernCanvas)
                {
                    BitmapImage modernBitmapImage = new BitmapImage(new Uri(ModernHeaderImageFilePath, UriKind.Relative));
                    // BitmapImage.Width and Height are in device-independent units, so they equal
                    // the pixel size only at 96 DPI.
                    modernCanvas.Width = modernBitmapImage.Width;
                    modernCanvas.Height = modernBitmapImage.Height;
                    if (modernCanvas.Background is ImageBrush modernImageBrush)
                    {
                        modernImageBrush.ImageSource = modernBitmapImage;
                        modernImageBrush.ImageSource.Freeze();
                        modernImageBrush.Freeze();
                    }
                }
            }

            if (File.Exists(ModernWizardImageFilePath))
            {
                // Left & Right Bottom
                VisualBrush modernVisualBrush = Resources["modernwizardimage"] as VisualBrush;
                StackPanel modernStackPanel = modernVisualBrush.Visual as StackPanel;
                if (modernStackPanel.Children[1] is Canvas modernCanvas)
                {
                    BitmapImage modernBitmapImage = new BitmapImage(new Uri(ModernWizardImageFilePath, UriKind.Relative));
                    modernCanvas.Width = modernBitmapImage.Width;
                    modernCanvas.Height = modernBitmapImage.Height;
                    if (modernCanvas.Background is ImageBrush modernImageBrush)
                    {
                        modernImageBrush.ImageSource = modernBitmapImage;
                        modernImageBrush.ImageSource.Freeze();
                        modernImageBrush.Freeze();
                    }
                }
            }

        }

        private void InitWizard()
        {
            // Relaunch replaces Cancel only when a destination folder is found from the current
            // directory and the package enables relaunch.
            if (!string.IsNullOrEmpty(XwaSettings.ReadDestinationFolderFromCurrentDirectory())
                && PackageEnableRelaunch)
            {
                wizard.CancelButtonContent = "Relaunch";
                wizard.Cancel += Wizard_Relaunch;
                completedPage.CancelButtonVisibility = WizardPageButtonVisibility.Visible;
            }
        }

        private void Wizard_Relaunch(object sender, RoutedEventArgs e)
        {
            // Starts the installer again with the skipreadme argument.
            _ = Process.Start(XwaSettings.GetInstallerPath(), "skipreadme");
        }

        private void Log_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Before the list's template is applied it has no visual children, so the scroll is
            // skipped. The cast expects the first child to be a Decorator whose first child is the
            // ScrollViewer; scrolling to the bottom keeps the newest entry visible.
            if (VisualTreeHelper.GetChildrenCount(logList) > 0)
            {
                ((ScrollViewer)VisualTreeHelper.GetChild(((Decorator)VisualTreeHelper.GetChild(logList, 0)), 0)).ScrollToBottom();
            }
        }

        private static FrameworkElement CreateLogText(string text)
        {
            return new TextBlock()
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
            };
        }

        private static void UpdateLogText(TextBlock item, string text)
        {
            item.Text = text;
        }

        private static FrameworkElement CreateLogProgress(string left, int position, int count)
        {
            // Label docked left, percentage docked right, and the progress bar added last so it
            // fills the space between. E.g. position 3, count 8 shows " 37.5 % [3/8]".
            DockPanel dockPanel = new DockPanel()
            {
                Children =
                {
                    new TextBlock()
                    {
                        Text = left + ":"
                    }
                }
            };

            DockPanel.SetDock(dockPanel.Children[0], Dock.Left);
            dockPanel.Children.Add(new TextBlock()
            {
                Text = string.Format(" {0:F1} % [{1}/{2}]", position * 100f / count, position, count)
            });

            DockPanel.SetDock(dockPanel.Children[1], Dock.Right);
            dockPanel.Children.Add(new ProgressBar()
            {
                Value = position,
                Minimum = 0,
                Maximum = count,
                Margin = new Thickness(5, 0, 5, 0)
            });

            return dockPanel;
        }

        private static void UpdateLogProgress(DockPanel item, string left, int position, int count)
        {
            // Relies on the child order built by CreateLogProgress; a child of another type is
            // left unchanged.
            if (item.Children[0] is TextBlock textBlock0)
            {
                textBlock0.Text = left + ":";
            }

            if (item.Children[1] is TextBlock textBlock1)
            {
                textBlock1.Text = string.Format(" {0:F1} % [{1}/{2}]", position * 100f / count, position, count);
            }

            if (item.Children[2] is ProgressBar progressBar)
            {
                progressBar.Value = position;
                progressBar.Maximum = count;
            }
        }

        public void LogAddText(string text)
        {
            // Dispatcher.Invoke waits for the UI thread, so these methods may be called from
            // worker threads and return only after the log has changed.
            Dispatcher.Invoke(new Action(() => Log.Add(CreateLogText(text))));
        }

        public void LogAddProgress(string left, int position, int count)
        {
            Dispatcher.Invoke(new Action(() => Log.Add(CreateLogProgress(left, position, count))));
        }

        public void LogUpdateLastText(string text)
        {
            Dispatcher.Invoke(new Action(() => {
                // Edits the last entry in place when it is text, else replaces it with a new text
                // entry; the log must not be empty.
                if (Log[Log.Count - 1] is TextBlock)
                {
                    UpdateLogText((TextBlock)Log[Log.Count - 1], text);
                }
                else
                {
                    Log[Log.Count - 1] = CreateLogText(text);
                }
            }));
        }

        public void LogUpdateLastProgress(string left, int position, int count)
        {
            Dispatcher.Invoke(new Action(() => {
                // Same pattern as LogUpdateLastText, for progress entries.
                if (Log[Log.Count - 1] is DockPanel)
                {
                    UpdateLogProgress((DockPanel)Log[Log.Count - 1], left, position, count);
                }
                else
                {
                    Log[Log.Count - 1] = CreateLogProgress(left, position, count);
                }
            }));
        }

        public void LogRemoveLastItem()
        {
            Dispatcher.Invoke(new Action(() => Log.RemoveAt(Log.Count - 1)));
        }

        public void DisableClose()
        {
            _isRunning = true;
        }

        public void EnableClose()
        {
            _isRunning = false;
        }

        public void SetIsBusy(bool isBusy)
        {
            // These set the indicator directly, without the dispatcher, so call them on the UI
            // thread.
            busyIndicator.IsBusy = isBusy;
        }

        public void SetBusyStep(int step)
        {
            busyIndicator.BusyContent = string.Format(
                "Please wait while initialising {0}. Step {1}...",
                PackageGuiText.SetupTextLower,
                step);
        }

        public void SetBusyStep(int step, long length)
        {
            busyIndicator.BusyContent = string.Format(
                "Please wait while initialising {0}. Step {1} Length {2}...",
                PackageGuiText.SetupTextLower,
                step, Helpers.StrFormatByteSize(length));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = _isRunning;
        }

        /// <summary>
        /// Runs the install once the window is loaded: records and settings first, then each
        /// package on the thread pool so the UI keeps responding, then the installer is closed and
        /// the completed page shown.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSelectedResultSet)
            {
                return;
            }

            if (LogSelectedComponents)
            {
                WriteSelectedComponentsLog();
            }
            // install.log is written before any package installs, listing every selected item.
            WriteInstalledExeLog();

            if (ValidateXWingDirectory)
            {
                XwaSettings.WriteXWingSettings(SelectedInstallPath, XWingInstallPath);
            }
            if (ValidateTieFighterDirectory)
            {
                XwaSettings.WriteTieFighterSettings(SelectedInstallPath, TieFighterInstallPath);
            }
            if (ValidateXWingVsTieFighterDirectory)
            {
                XwaSettings.WriteXWingVsTieFighterSettings(SelectedInstallPath, XWingVsTieFighterInstallPath);
            }

            // From here until EnableClose the window refuses to close.
            DisableClose();

            LogAddText(PackageGuiText.InstallText + " Path: " + SelectedInstallPath);

            // Required and available space are only logged; the install proceeds whatever they
            // are.
            long extractedLength = XwaSettings.GetInstallerExtractedLength(SelectedPackageItems);
            long availableLength = IOHelpers.GetDirectoryAvailableSpace(SelectedInstallPath);
            LogAddText("Required space: " + Helpers.StrFormatByteSize(extractedLength) +
                " Available space: " + Helpers.StrFormatByteSize(availableLength));

            // The installer receives this window, the short package name, the target path and the
            // backup setting.
            var installer = new PackageInstaller(this,
                PackageNameShort, SelectedInstallPath, PackageDisableBackup)
            {
                CreateDesktopShortcuts = CreateDesktopShortcuts
            };

            for (int i = 0; i < SelectedPackageItems.Count; ++i)
            {
                var item = SelectedPackageItems[i];
                LogAddText($"[{i + 1}/{SelectedPackageItems.Count}] {PackageGuiText.InstallingText} {item.Item2}...");
                // Awaiting resumes on the UI thread, so the following log update and the next
                // iteration run there.
                await Task.Run(() =>
                {
                    // An item with an empty Item1 or no matching zip installs nothing, but its
                    // line is still marked installed below.
                    if (!string.IsNullOrEmpty(item.Item1))
                    {
                        string packageFilePath = item.Item1 + ".zip";
                        if (File.Exists(packageFilePath))
                        {
                            installer.InstallPackage(packageFilePath);
                        }
                    }
                });
                // Rewrites whichever entry is last at this point; that is the line added above
                // only if nothing else was logged meanwhile.
                LogUpdateLastText(
                    $"[{i + 1}/{SelectedPackageItems.Count}] {item.Item2}... {PackageGuiText.InstalledTextLower}.");
            }

            LogAddText("Completing " + PackageGuiText.InstallTextLower + "...");
            // Closing the installer also runs off the UI thread; only after it finishes is closing
            // allowed and the completed page shown.
            await Task.Run(() => installer.Close());
            LogAddText("Completed.");
            EnableClose();

            installingPage.CanSelectNextPage = true;
            wizard.CurrentPage = completedPage;
        }

        private void WriteSelectedComponentsLog()
        {
            string exePath = XwaSettings.GetInstallerPath();
            if (string.IsNullOrEmpty(exePath))
            {
                return;
            }
            // E.g. setup.exe appends to setup.log beside it; each run adds the time, installer
            // file name, path, item names and a blank separator line.
            string modActivationPath = Path.ChangeExtension(exePath, "log");

            using (var stream = new StreamWriter(modActivationPath, true, _encoding))
            {
                // The invariant culture makes the timestamp read the same whatever the system
                // locale.
                stream.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                stream.WriteLine(Path.GetFileName(exePath));
                stream.WriteLine(PackageGuiText.InstallText + " Path: " + SelectedInstallPath);
                foreach (var item in SelectedPackageItems)
                {
                    stream.WriteLine(item.Item2);
                }
                stream.WriteLine();
            }
        }

        private void WriteInstalledExeLog()
        {
            string exePath = XwaSettings.GetInstallerPath();
            if (string.IsNullOrEmpty(exePath))
            {
                return;
            }
            // Appends to install.log in the chosen folder, in the same layout without the path
            // line; like the other log, it is skipped when the installer path is empty.
            string installLogFilePath = Path.Combine(SelectedInstallPath, "install.log");

            using (var stream = new StreamWriter(installLogFilePath, true, _encoding))
            {
                stream.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                stream.WriteLine(Path.GetFileName(exePath));
                foreach (var item in SelectedPackageItems)
                {
                    stream.WriteLine(item.Item2);
                }
                stream.WriteLine();
            }
        }
    }
}
