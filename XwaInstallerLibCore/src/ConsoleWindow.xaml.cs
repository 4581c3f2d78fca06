/*
 * Runs the install stage of the setup wizard. At construction it reads Package.json into the
 * Package properties, swaps in optional header and side images, and configures the wizard. When
 * the window loads with a selection already set, it writes logs and settings, then installs each
 * selected package zip on a worker task through a PackageInstaller before moving to the completed
 * page. Files are looked up in a package archive, in the package folder or in the current
 * directory, depending on MainCore. Progress entries go into Log through methods that marshal onto
 * the UI thread, while DisableClose and EnableClose keep the window open during the install.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wizard = Xceed.Wpf.Toolkit.Wizard;
using WizardPage = Xceed.Wpf.Toolkit.WizardPage;
using WizardPageButtonVisibility = Xceed.Wpf.Toolkit.WizardPageButtonVisibility;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// Interaction logic for ConsoleWindow.xaml
    /// </summary>
    public partial class ConsoleWindow : Window
    {
        private const string ModernHeaderImageFilePath = "modern-header.bmp";
        private const string ModernWizardImageFilePath = "modern-wizard.bmp";
        private const string PackageConfigFilePath = "Package.json";


        /// <summary>
        /// Latin-1 maps each character to one byte, and both log files are appended with this
        /// encoding.
        /// </summary>
        private static readonly Encoding _encoding = Encoding.GetEncoding("iso-8859-1");


        /// <summary>
        /// DisableClose sets this flag and EnableClose clears it; Window_Closing cancels any close
        /// request while it is true.
        /// </summary>
        private bool _isRunning;


        /// <summary>
        /// Holds the log entries as UI elements, a TextBlock for text and a DockPanel for progress.
        /// It must be changed on the UI thread, which is why the Log methods go through the
        /// Dispatcher.
        /// </summary>
        public ObservableCollection<object> Log { get; } = new ObservableCollection<object>();

        public ConsoleWindow()
        {
            InitializeComponent();

            // SetPackageProperties must run before InitWizard and the Title line, since both read
            // the package values it fills. InitializeComponent comes first so that the resources
            // and named controls these steps touch exist.
            SetPackageProperties();
            LoadModernWizardImageResource();
            InitWizard();
            Title = $"{PackageName} {PackageVersion} {PackageGuiText.SetupText}";
            DataContext = this;
            Log.CollectionChanged += Log_CollectionChanged;
        }

        public bool IsSelectedResultSet { get; set; }

        public string SelectedInstallPath { get; set; }

        public string XWingInstallPath { get; set; }

        public string TieFighterInstallPath { get; set; }

        public string XWingVsTieFighterInstallPath { get; set; }

        /// <summary>
        /// Key (install path of the package); Value (friendly name of the group and item)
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
            var package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);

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
            // With a package path set, relaunching is turned off whatever Package.json says, which
            // in turn keeps InitWizard from showing the Relaunch button.
            if (MainCore.HasPackagePath)
            {
                PackageEnableRelaunch = false;
            }
        }

        /// <summary>
        /// Replaces the default artwork only when an image file is found; a missing file leaves the
        /// XAML images as they are. The modern-wizard image is loaded twice, once for the
        /// modernwizardimage2 brush and once for the second canvas of the modernwizardimage visual.
        /// </summary>
        private void LoadModernWizardImageResource()
        {
            if (FileExists(ModernWizardImageFilePath))
            {
                var modernWizardGraphicsImageBrushLeft = Resources["modernwizardimage2"] as ImageBrush;
                var image = LoadBitmapImage(ModernWizardImageFilePath);
                modernWizardGraphicsImageBrushLeft.ImageSource = image;
                // Freezing makes the image and brush read-only and shareable across threads, so
                // the Viewport has to be set before the brush itself is frozen.
                modernWizardGraphicsImageBrushLeft.ImageSource.Freeze();
                modernWizardGraphicsImageBrushLeft.Viewport = new Rect(0, 0, image.PixelWidth, image.PixelHeight);
                modernWizardGraphicsImageBrushLeft.Freeze();
            }

            if (FileExists(ModernHeaderImageFilePath))
            {
                // modern-header image
                var modernWizardVisualBrushStackPanel = (Resources["modernwizardimage"] as VisualBrush).Visual as StackPanel;
                // The StackPanel's first child is taken as the header canvas and its second as the
                // wizard canvas. A child of another type, or a background that isn't an
                // ImageBrush, is skipped by the null checks.
                var canvasHeaderImage = modernWizardVisualBrushStackPanel.Children[0] as Canvas;
                if (canvasHeaderImage != null)
                {
                    var headerImage = LoadBitmapImage(ModernHeaderImageFilePath);
                    // Width and Height are in device-independent units derived from the bitmap's
                    // DPI, unlike the PixelWidth and PixelHeight used for the viewport above.
                    canvasHeaderImage.Width = headerImage.Width;
                    canvasHeaderImage.Height = headerImage.Height;
                    var canvasHeaderImageBackgroundBrush = canvasHeaderImage.Background as ImageBrush;
                    if (canvasHeaderImageBackgroundBrush != null)
                    {
                        canvasHeaderImageBackgroundBrush.ImageSource = headerImage;
                        canvasHeaderImageBackgroundBrush.ImageSource.Freeze();
                        canvasHeaderImageBackgroundBrush.Freeze();
                    }
                }
            }

            if (FileExists(ModernWizardImageFilePath))
            {
                // modern-wizard image
                var modernWizardVisualBrushStackPanel = (Resources["modernwizardimage"] as VisualBrush).Visual as StackPanel;
                var canvasWizardImage = modernWizardVisualBrushStackPanel.Children[1] as Canvas;
                if (canvasWizardImage != null)
                {
                    var wizardImage = LoadBitmapImage(ModernWizardImageFilePath);
                    canvasWizardImage.Width = wizardImage.Width;
                    canvasWizardImage.Height = wizardImage.Height;
                    var canvasWizardImageBackgroundBrush = canvasWizardImage.Background as ImageBrush;
                    if (canvasWizardImageBackgroundBrush != null)
                    {
                        canvasWizardImageBackgroundBrush.ImageSource = wizardImage;
                        canvasWizardImageBackgroundBrush.ImageSource.Freeze();
                        canvasWizardImageBackgroundBrush.Freeze();
                    }
                }
            }
        }

        /// <summary>
        /// Looks the name up in the opened package archive when there is one, else under
        /// MainCore.PackagePath when a package path is set, else relative to the current directory.
        /// LoadBitmapImage follows the same order, so a name found here is opened from the same
        /// place there.
        /// </summary>
        private static bool FileExists(string filename)
        {
            if (MainCore.HasPackagePath)
            {
                if (MainCore.PackageArchive != null)
                {
                    return MainCore.PackageArchive.GetEntryByName(filename) != null;
                }
                return File.Exists(Path.Combine(MainCore.PackagePath, filename));
            }
            return File.Exists(filename);
        }

        private static BitmapImage LoadBitmapImage(string path)
        {

            Stream stream;

            if (MainCore.HasPackagePath)
            {
                if (MainCore.PackageArchive != null)
                {
                    // The archive entry is copied into a MemoryStream and rewound so that decoding
                    // reads from the start and still works after the entry stream is disposed at
                    // the end of the using block.
                    using (var entryStream = MainCore.PackageArchive.OpenEntryByName(path))
                    {
                        stream = new MemoryStream();
                        entryStream.CopyTo(stream);
                        stream.Position = 0;
                    }
                }
                else
                {
                    stream = File.OpenRead(Path.Combine(MainCore.PackagePath, path));
                }
            }
            else
            {
                stream = File.OpenRead(path);
            }

            try
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad makes EndInit read the whole image into memory, which is what lets the
                // finally block dispose the stream while the returned bitmap stays usable.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// The Cancel button becomes a Relaunch button shown on the completed page, but only when a
        /// destination folder is recorded for the current directory and relaunching is enabled.
        /// </summary>
        private void InitWizard()
        {
            if (!string.IsNullOrEmpty(XwaSettings.ReadDestinationFolderFromCurrentDirectory()) && PackageEnableRelaunch)
            {
                wizard.CancelButtonContent = "Relaunch";
                wizard.Cancel += Wizard_Relaunch;
                completedPage.CancelButtonVisibility = WizardPageButtonVisibility.Visible;
            }
        }


        /// <summary>
        /// Returns this process's executable path and its original arguments, each wrapped in
        /// double quotes; for the arguments a and b c, the string is "a" "b c".
        /// </summary>
        private static (string path, string arguments) GetInstallerPathAndArguments()
        {
            using (var process = System.Diagnostics.Process.GetCurrentProcess())
            {
                using (var mainModule = process.MainModule)
                {
                    // StartInfo of the current process does not hold its command line, so the
                    // arguments it was started with are quoted back together.
                    var arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(t => "\"" + t + "\""));
                    return (mainModule.FileName, arguments);
                }
            }
        }

        private void Wizard_Relaunch(object sender, RoutedEventArgs e)
        {
            var (path, arguments) = GetInstallerPathAndArguments();
            // Trim removes the leading space when there were no arguments, so the new instance
            // then gets just skipreadme. The current window is not closed here.
            arguments += " skipreadme";
            arguments = arguments.Trim();
            System.Diagnostics.Process.Start(path, arguments);
        }

        private void Log_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each change scrolls logList to its end by reaching into its template, taking the
            // first visual child as a Decorator whose first child is the ScrollViewer. Before the
            // template is applied there are no children, and nothing happens.
            if (VisualTreeHelper.GetChildrenCount(logList) > 0)
            {
                ((ScrollViewer)VisualTreeHelper.GetChild((Decorator)VisualTreeHelper.GetChild(logList, 0), 0)).ScrollToBottom();
            }
        }

        private static FrameworkElement CreateLogText(string text)
        {
            return new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap
            };
        }

        private static void UpdateLogText(TextBlock item, string text)
        {
            item.Text = text;
        }

        /// <summary>
        /// Builds a row of label, percentage text and bar. The two texts are docked left and right
        /// before the bar is added, so the bar fills the space between them. For Copy, 3 and 8, the
        /// text reads Copy: 37.5 % [3/8]. The division is floating point, so a count of 0 does not
        /// throw.
        /// </summary>
        private static FrameworkElement CreateLogProgress(string left, int position, int count)
        {
            var dockPanel = new DockPanel
            {
                Children =
                {
                    new TextBlock
                    {
                        Text = left + ":"
                    }
                }
            };
            DockPanel.SetDock(dockPanel.Children[0], Dock.Left);
            dockPanel.Children.Add(new TextBlock
            {
                Text = $" {position * 100f / count:F1} % [{position}/{count}]"
            });
            DockPanel.SetDock(dockPanel.Children[1], Dock.Right);
            dockPanel.Children.Add(new ProgressBar
            {
                Value = position,
                Minimum = 0,
                Maximum = count,
                Margin = new Thickness(5, 0, 5, 0)
            });
            return dockPanel;
        }

        /// <summary>
        /// Updates an existing progress row in place, relying on the child order that
        /// CreateLogProgress builds; a child of another type is left untouched.
        /// </summary>
        private static void UpdateLogProgress(DockPanel item, string left, int position, int count)
        {
            if (item.Children[0] is TextBlock textBlockLeft)
            {
                textBlockLeft.Text = left + ":";
            }

            if (item.Children[1] is TextBlock textBlock)
            {
                textBlock.Text = $" {position * 100f / count:F1} % [{position}/{count}]";
            }

            if (item.Children[2] is ProgressBar progressBar)
            {
                progressBar.Value = position;
                progressBar.Maximum = count;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the change synchronously on the UI thread, so these methods can
        /// be called from worker tasks and return only once Log has changed.
        /// </summary>
        public void LogAddText(string text)
        {
            Dispatcher.Invoke(() =>
            {
                Log.Add(CreateLogText(text));
            });
        }

        public void LogAddProgress(string left, int position, int count)
        {
            Dispatcher.Invoke(() =>
            {
                Log.Add(CreateLogProgress(left, position, count));
            });
        }

        /// <summary>
        /// Requires Log to hold at least one entry. A TextBlock in last place is edited in place,
        /// while any other element, such as a progress row, is replaced by a new text entry.
        /// </summary>
        public void LogUpdateLastText(string text)
        {
            Dispatcher.Invoke(() =>
            {
                if (Log[Log.Count - 1] is TextBlock item)
                {
                    UpdateLogText(item, text);
                }
                else
                {
                    Log[Log.Count - 1] = CreateLogText(text);
                }
            });
        }

        /// <summary>
        /// Requires a non-empty Log. A DockPanel in last place is updated in place, while any other
        /// element is replaced by a new progress row.
        /// </summary>
        public void LogUpdateLastProgress(string left, int position, int count)
        {
            Dispatcher.Invoke(() =>
            {
                if (Log[Log.Count - 1] is DockPanel item)
                {
                    UpdateLogProgress(item, left, position, count);
                }
                else
                {
                    Log[Log.Count - 1] = CreateLogProgress(left, position, count);
                }
            });
        }

        public void LogRemoveLastItem()
        {
            // An empty Log makes RemoveAt throw, so this needs at least one entry.
            Dispatcher.Invoke(() => { Log.RemoveAt(Log.Count - 1); });
        }

        /// <summary>
        /// Sets a flag preventing the window from being closed.
        /// Call this if you are beginning a critical section, for
        /// example, when performing a backup and creating folders.
        /// </summary>
        public void DisableClose()
        {
            _isRunning = true;
        }

        /// <summary>
        /// Clears the flag preventing the window from being closed.
        /// Call this if you are just ending a critical section,
        /// for example, when performing a backup and creating folders.
        /// </summary>
        public void EnableClose()
        {
            _isRunning = false;
        }

        /// <summary>
        /// These set busyIndicator directly, not through the Dispatcher, so they have to be called
        /// on the UI thread.
        /// </summary>
        public void SetIsBusy(bool isBusy)
        {
            busyIndicator.IsBusy = isBusy;
        }

        public void SetBusyStep(int step)
        {
            // The busy message shows the step number, and in the overload below also the length
            // formatted by Helpers.StrFormatByteSize, worded with the package's lowercase setup
            // text.
            busyIndicator.BusyContent = $"Please wait while initialising {PackageGuiText.SetupTextLower}. Step {step}...";
        }

        public void SetBusyStep(int step, long length)
        {
            busyIndicator.BusyContent = $"Please wait while initialising {PackageGuiText.SetupTextLower}. Step {step} Length {Helpers.StrFormatByteSize(length)}...";
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling while _isRunning is set keeps the window open for the whole span between
            // DisableClose and EnableClose.
            e.Cancel = _isRunning;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing is logged or installed unless the selection properties were set before the
            // window loaded.
            if (!IsSelectedResultSet)
            {
                return;
            }

            if (LogSelectedComponents)
            {
                WriteSelectedComponentsLog();
            }

            // The install.log is written into SelectedInstallPath before any package is installed
            // there.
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

            // Closing is blocked from here until EnableClose after installer.Close, covering every
            // package and the final step.
            DisableClose();

            LogAddText(PackageGuiText.InstallText + " Path: " + SelectedInstallPath);
            // Required and available space are only logged, and the install goes ahead even when
            // the required length exceeds the free space.
            var installRequiredLength = XwaSettings.GetInstallerExtractedLength(SelectedPackageItems);
            var installAvailableSpace = IOHelpers.GetDirectoryAvailableSpace(SelectedInstallPath);
            LogAddText($"Required space: {Helpers.StrFormatByteSize(installRequiredLength)} Available space: {Helpers.StrFormatByteSize(installAvailableSpace)}");

            var installer = new PackageInstaller(this, PackageNameShort, SelectedInstallPath, PackageDisableBackup)
            {
                CreateDesktopShortcuts = CreateDesktopShortcuts
            };

            for (var itemIndex = 0; itemIndex < SelectedPackageItems.Count; itemIndex++)
            {
                var item = SelectedPackageItems[itemIndex];
                LogAddText($"[{itemIndex + 1}/{SelectedPackageItems.Count}] {PackageGuiText.InstallingText} {item.Item2}...");
                // Each package runs on a thread-pool task so the UI stays responsive. The await
                // resumes on the UI thread, so items are installed one at a time, in list order.
                await Task.Run(() =>
                {
                    // An item with an empty path, or whose path plus .zip is not found, is skipped
                    // silently, yet the line after the task still reports it as installed.
                    if (!string.IsNullOrEmpty(item.Item1))
                    {
                        var packageFilename = item.Item1 + ".zip";
                        if (FileExists(packageFilename))
                        {
                            installer.InstallPackage(packageFilename);
                        }
                    }
                });
                // Rewrites whatever entry is last in Log at this point, normally the installing
                // line added above.
                LogUpdateLastText($"[{itemIndex + 1}/{SelectedPackageItems.Count}] {item.Item2}... {PackageGuiText.InstalledTextLower}.");
            }

            LogAddText("Completing " + PackageGuiText.InstallTextLower + "...");
            // installer.Close also runs off the UI thread, and only after every package has been
            // processed.
            await Task.Run(() =>
            {
                installer.Close();
            });
            LogAddText("Completed.");

            EnableClose();

            // The installing page is unlocked before the wizard moves to the completed page.
            installingPage.CanSelectNextPage = true;
            wizard.CurrentPage = completedPage;
        }

        /// <summary>
        /// Appends one block per run to a file named after the installer with a .log extension: an
        /// invariant-culture timestamp, the installer file name, the install path, each selected
        /// item name and a blank line. Without an installer path, nothing is written.
        /// </summary>
        private void WriteSelectedComponentsLog()
        {
            var installerPath = XwaSettings.GetInstallerPath() ?? MainCore.PackageZipPath;
            if (string.IsNullOrEmpty(installerPath))
            {
                return;
            }

            using (var writer = new StreamWriter(Path.ChangeExtension(installerPath, "log"), true, _encoding))
            {
                writer.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(Path.GetFileName(installerPath));
                writer.WriteLine(PackageGuiText.InstallText + " Path: " + SelectedInstallPath);
                foreach (var item in SelectedPackageItems)
                {
                    writer.WriteLine(item.Item2);
                }

                writer.WriteLine();
            }
        }

        /// <summary>
        /// Appends the same block minus the path line to install.log inside the install folder, and
        /// is likewise skipped when no installer path is known.
        /// </summary>
        private void WriteInstalledExeLog()
        {
            var installerPath = XwaSettings.GetInstallerPath() ?? MainCore.PackageZipPath;
            if (string.IsNullOrEmpty(installerPath))
            {
                return;
            }

            using (var writer = new StreamWriter(Path.Combine(SelectedInstallPath, "install.log"), true, _encoding))
            {
                writer.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(Path.GetFileName(installerPath));
                foreach (var item in SelectedPackageItems)
                {
                    writer.WriteLine(item.Item2);
                }

                writer.WriteLine();
            }
        }
    }
}
