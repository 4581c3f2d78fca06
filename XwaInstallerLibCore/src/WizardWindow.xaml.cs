/*
 * Drives a WPF setup wizard that reads a package description and optional license, readme and
 * image files from the package location, then builds the requirement and component panels from
 * that data. The Loaded handler runs the setup in a fixed order: it reads the package data first,
 * because later steps need its flags and requirement list, then nests and binds component groups,
 * wires the page chain and applies the current-directory shortcut. The window is its own
 * DataContext, and the folder properties validate in their setters and raise PropertyChanged.
 * Wizard_Finish walks the component tree and copies paths and choices into public result
 * properties, flagged by IsSelectedResultSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Both bitmap names are resolved like every other package file, through FileExists and
        /// LoadBitmapImage, which look in the archive, the package folder or the current directory.
        /// </summary>
        private const string ModernHeaderImageFilePath = "modern-header.bmp";
        private const string ModernWizardImageFilePath = "modern-wizard.bmp";

        /// <summary>
        /// Each folder has three values: the path text, the warning shown when the path fails
        /// detection (empty when valid or blank), and whether its page may advance. Only the path
        /// setter writes the other two, so they stay in step.
        /// </summary>
        private string _folderText;
        private string _folderTextError;
        private bool _folderTextCanSelectNextPage;

        /// <summary>
        /// The three companion-game folders are only filled and validated when the matching
        /// Validate flag from the package is set; otherwise they stay null and are passed through
        /// unchanged at finish.
        /// </summary>
        private string _xwingFolderText;
        private string _xwingFolderTextError;
        private bool _xwingFolderTextCanSelectNextPage;

        private string _tieFighterFolderText;
        private string _tieFighterFolderTextError;
        private bool _tieFighterFolderTextCanSelectNextPage;

        private string _xwingVsTieFighterFolderText;
        private string _xwingVsTieFighterFolderTextError;
        private bool _xwingVsTieFighterFolderTextCanSelectNextPage;
        /// <summary>
        /// One converter is shared by every item-description binding. It shows a description only
        /// while its toggle is checked; an unchecked or null IsChecked collapses it.
        /// </summary>
        private readonly BooleanToVisibilityConverter _visibilityConverter = new BooleanToVisibilityConverter();

        /// <summary>
        /// Raised by every setter below so that bindings on this window, which is its own
        /// DataContext, pick up path, warning and can-advance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public WizardWindow()
        {
            // All package-dependent setup waits for Loaded, because it needs the named page and
            // panel elements and can show message boxes.
            InitializeComponent();
        }

        /// <summary>
        /// Setup order matters. Package data must load before the groups are nested, and before the
        /// page chain is built from the Validate flags and requirement count. The page chain must
        /// exist before the current-directory shortcut relinks it and before page removal. An
        /// exception at any step skips the rest of the try block.
        /// </summary>
        private void WizardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Also builds the requirements and component panels, which SetPackageGroupsBinding
                // then rearranges.
                SetPackageProperties();
                // Must follow SetPackageProperties, since it only rearranges group boxes that
                // already exist in packageGroupsPanel.
                SetPackageGroupsBinding();
                LoadModernWizardImageResource();
                LoadLicense();
                LoadReadme();
                // May assign FolderText, which runs full validation and can show the Steam prompt
                // while the window is still loading.
                InitWizard();
                // Needs PackageGuiText from the package file; a missing GuiText section throws
                // here and lands in the catch.
                Title = PackageName + " " + PackageVersion + " " + PackageGuiText.SetupText;
                // Set last, so the first binding pass reads fully populated properties, including
                // a FolderText that InitWizard may already have validated.
                DataContext = this;
            }
            catch (Exception ex)
            {
                // Shows the full exception, stack trace included, for any failure such as an
                // unreadable Package.json or RTF file. Close does not leave this method, so the
                // Enter wiring below still runs afterwards.
                MessageBox.Show(ex.ToString(), "XwaInstallerLibCore Config Error - Press Ctrl + C to copy the text");
                Close();
            }
            // Only the current-directory shortcut, which links the information page straight to
            // components, bypasses the destination page; the defaults then load on components.
            if (componentsPage.PreviousPage != informationPage)
            {
                // Subscribing to Enter reloads the stored defaults each time the user reaches the
                // destination page, including when coming back from a later page.
                destinationFolderPage.Enter += DestinationFolderPage_Enter;
            }
            else
            {
                componentsPage.Enter += DestinationFolderPage_Enter;
            }
            // With SkipReadmePage, InitWizard has already entered components.
            if (wizard.CurrentPage == componentsPage)
            {
                // The Enter event for the already-current components page has passed, so the
                // handler is called directly to load the defaults once.
                DestinationFolderPage_Enter(componentsPage, e);
            }
        }

        /// <summary>
        /// The destination folder is read first because each companion default is derived from
        /// FolderText. Each companion setter only fills an empty box, so folders the user already
        /// chose are kept. If no stored destination exists, FolderText keeps its value, for example
        /// the suggested install path.
        /// </summary>
        private void DestinationFolderPage_Enter(object sender, RoutedEventArgs e)
        {
            SetDefaultDestinationFolder();
            SetDefaultXWingFolder();
            SetDefaultTieFighterFolder();
            SetDefaultXWingVsTieFighterFolder();
        }

        /// <summary>
        /// Set by the caller before the window loads. It only matters when the current-directory
        /// shortcut applies: then it pre-accepts the license and jumps straight to the components
        /// page.
        /// </summary>
        public bool SkipReadmePage { get; set; }
        /// <summary>
        /// False until Wizard_Finish runs. Callers should read the result properties below only
        /// when it is true, since cancelling the wizard leaves them unset.
        /// </summary>
        public bool IsSelectedResultSet { get; private set; }
        public string SelectedInstallPath { get; private set; }
        public string XWingInstallPath { get; private set; }
        public string TieFighterInstallPath { get; private set; }
        public string XWingVsTieFighterInstallPath { get; private set; }
        /// <summary>
        /// Pairs of (item key, display name), in depth-first order, for every checked item in a
        /// collected group.
        /// </summary>
        public List<Tuple<string, string>> SelectedPackageItems { get; private set; }
        public bool LogSelectedComponents { get; private set; }
        public bool CreateDesktopShortcuts { get; private set; }
        /// <summary>
        /// These three flags come from the package file. Each one adds the matching folder page to
        /// the chain and enables reading that game's default folder.
        /// </summary>
        public bool ValidateXWingDirectory { get; set; }
        public bool ValidateTieFighterDirectory { get; set; }
        public bool ValidateXWingVsTieFighterDirectory { get; set; }
        /// <summary>
        /// Read by InitWizardRemovePages; RemoveLicensePage and RemoveInformationPage also stop the
        /// matching RTF file from being loaded.
        /// </summary>
        public bool RemoveTitlePage { get; set; }
        public bool RemoveLicensePage { get; set; }
        public bool RemoveInformationPage { get; set; }
        public string PackageCompany { get; set; }
        public string PackageName { get; set; }
        public string PackageNameShort { get; set; }
        public string PackageTitle { get; set; }
        public string PackageTitleCompleted { get; set; }
        public string PackageVersion { get; set; }
        public string PackageVersionDate { get; set; }
        /// <summary>
        /// Used in the window title and in the folder prompts and warnings, so it must not be null.
        /// </summary>
        public SetupGuiText PackageGuiText { get; set; }
        /// <summary>
        /// Must not be null, since its Count is read when the pages are built. An empty list leaves
        /// the requirements page out of the chain.
        /// </summary>
        public List<SetupRequirement> SetupRequirements { get; set; }

        /// <summary>
        /// Unlike the other path setters, this one has no equality check. Assigning the same path
        /// again re-runs detection, the Steam prompt and the requirements rebuild.
        /// </summary>
        public string FolderText
        {
            get
            {
                return _folderText;
            }
            set
            {
                // Blocking the page first means any early return below, including a blank path,
                // leaves it unable to advance.
                FolderTextCanSelectNextPage = false;
                _folderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderText)));

                if (string.IsNullOrEmpty(value))
                {
                    FolderTextError = string.Empty;
                    return;
                }

                if (!XwaSettings.IsXWADirectory(value))
                {
                    FolderTextError = "WARNING: Invalid X-Wing: Alliance Destination Folder!!\n\n" +
                        "X-Wing: Alliance has NOT been Detected in the Destination Folder you've selected.\n\n" +
                        "Please select a valid X-Wing: Alliance Destination Folder or reinstall X-Wing: Alliance and try again.";
                    return;
                }

                // Checked only after the folder is recognised as an X-Wing: Alliance install, so a
                // folder that is not a game folder gets the detection warning and not the version
                // warning.
                if (!XwaSettings.IsXWAExeVersion202(value))
                {
                    FolderTextError = "WARNING: Incorrect game version!!\n\n" +
                        "X-Wing: Alliance has not yet been updated to version 2.02.\n\n" +
                        "Please install the xwaupd202.exe before attempting to " + PackageGuiText.InstallTextLower + " the " + PackageName + ".";
                    return;
                }

                // Answering No returns without touching FolderTextError. The previous warning, or
                // an empty one, stays while the page remains blocked.
                if (XwaSettings.IsSteamDirectory(value)
                    && MessageBox.Show("It seems that you have selected a Steam folder (" + value + ")." +
                        " It is recommended to install to a folder outside Steam. You can create a duplicate folder with the Copy button.\n" +
                        "Do you want to continue with the selected folder?", Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                FolderTextError = string.Empty;
                // Must be set before BuildPackageRequirementsPanel runs, because that method
                // clears the panel and disables the requirements page whenever this flag is false.
                FolderTextCanSelectNextPage = true;
                // With a valid destination, each enabled companion folder that is still empty is
                // filled from that install's stored settings.
                SetDefaultXWingFolder();
                SetDefaultTieFighterFolder();
                SetDefaultXWingVsTieFighterFolder();
                BuildPackageRequirementsPanel(SetupRequirements);
            }
        }
        public string FolderTextError
        {
            get
            {
                return _folderTextError;
            }
            set
            {
                // Skipping equal values avoids redundant change notifications; the path setters
                // assign this on every validation.
                if (value == _folderTextError)
                {
                    return;
                }
                _folderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTextError)));
            }
        }
        public bool FolderTextCanSelectNextPage
        {
            get
            {
                return _folderTextCanSelectNextPage;
            }
            set
            {
                if (value == _folderTextCanSelectNextPage)
                {
                    return;
                }
                _folderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderTextCanSelectNextPage)));
            }
        }
        public string XWingFolderText
        {
            get
            {
                return _xwingFolderText;
            }
            set
            {
                // Reassigning the same path is ignored, so picking the current folder again does
                // not re-validate or notify.
                if (value == _xwingFolderText)
                {
                    return;
                }
                XWingFolderTextCanSelectNextPage = false;
                _xwingFolderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingFolderText)));

                if (string.IsNullOrEmpty(value))
                {
                    XWingFolderTextError = string.Empty;
                    return;
                }

                // Only detection is checked for this game; there is no version or Steam check as
                // there is for the destination.
                if (!XwaSettings.IsXWingDirectory(value))
                {
                    XWingFolderTextError = "WARNING: Invalid X-Wing Folder!!\n\n" +
                        "X-Wing has NOT been Detected in the Folder you've selected.\n\n" +
                        "Please select a valid X-Wing Folder or reinstall X-Wing and try again.";
                    return;
                }

                XWingFolderTextError = string.Empty;
                XWingFolderTextCanSelectNextPage = true;
            }
        }
        public string XWingFolderTextError
        {
            get
            {
                return _xwingFolderTextError;
            }
            set
            {
                if (value == _xwingFolderTextError)
                {
                    return;
                }
                _xwingFolderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingFolderTextError)));
            }
        }
        public bool XWingFolderTextCanSelectNextPage
        {
            get
            {
                return _xwingFolderTextCanSelectNextPage;
            }
            set
            {
                if (value == _xwingFolderTextCanSelectNextPage)
                {
                    return;
                }
                _xwingFolderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingFolderTextCanSelectNextPage)));
            }
        }
        public string TieFighterFolderText
        {
            get
            {
                return _tieFighterFolderText;
            }
            set
            {
                if (value == _tieFighterFolderText)
                {
                    return;
                }
                // Same flow as XWingFolderText, using TIE Fighter detection: block the page, store
                // and notify, then clear the warning on blank input or set it on failed detection.
                TieFighterFolderTextCanSelectNextPage = false;
                _tieFighterFolderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TieFighterFolderText)));

                if (string.IsNullOrEmpty(value))
                {
                    TieFighterFolderTextError = string.Empty;
                    return;
                }

                if (!XwaSettings.IsTieFighterDirectory(value))
                {
                    TieFighterFolderTextError = "WARNING: Invalid TIE Fighter Folder!!\n\n" +
                        "TIE Fighter has NOT been Detected in the Folder you've selected.\n\n" +
                        "Please select a valid TIE Fighter Folder or reinstall TIE Fighter and try again.";
                    return;
                }

                TieFighterFolderTextError = string.Empty;
                TieFighterFolderTextCanSelectNextPage = true;
            }
        }
        public string TieFighterFolderTextError
        {
            get
            {
                return _tieFighterFolderTextError;
            }
            set
            {
                if (value == _tieFighterFolderTextError)
                {
                    return;
                }
                _tieFighterFolderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TieFighterFolderTextError)));
            }
        }
        public bool TieFighterFolderTextCanSelectNextPage
        {
            get
            {
                return _tieFighterFolderTextCanSelectNextPage;
            }
            set
            {
                if (value == _tieFighterFolderTextCanSelectNextPage)
                {
                    return;
                }
                _tieFighterFolderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TieFighterFolderTextCanSelectNextPage)));
            }
        }
        public string XWingVsTieFighterFolderText
        {
            get
            {
                return _xwingVsTieFighterFolderText;
            }
            set
            {
                if (value == _xwingVsTieFighterFolderText)
                {
                    return;
                }
                // Same flow as XWingFolderText, using X-Wing vs TIE Fighter detection.
                XWingVsTieFighterFolderTextCanSelectNextPage = false;
                _xwingVsTieFighterFolderText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingVsTieFighterFolderText)));

                if (string.IsNullOrEmpty(value))
                {
                    XWingVsTieFighterFolderTextError = string.Empty;
                    return;
                }

                if (!XwaSettings.IsXWingVsTieFighterDirectory(value))
                {
                    XWingVsTieFighterFolderTextError = "WARNING: Invalid X-Wing vs TIE Fighter Folder!!\n\n" +
                        "X-Wing vs TIE Fighter has NOT been Detected in the Folder you've selected.\n\n" +
                        "Please select a valid X-Wing vs TIE Fighter Folder or reinstall X-Wing vs TIE Fighter and try again.";
                    return;
                }

                XWingVsTieFighterFolderTextError = string.Empty;
                XWingVsTieFighterFolderTextCanSelectNextPage = true;
            }
        }
        public string XWingVsTieFighterFolderTextError
        {
            get
            {
                return _xwingVsTieFighterFolderTextError;
            }
            set
            {
                if (value == _xwingVsTieFighterFolderTextError)
                {
                    return;
                }
                _xwingVsTieFighterFolderTextError = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingVsTieFighterFolderTextError)));
            }
        }
        public bool XWingVsTieFighterFolderTextCanSelectNextPage
        {
            get
            {
                return _xwingVsTieFighterFolderTextCanSelectNextPage;
            }
            set
            {
                if (value == _xwingVsTieFighterFolderTextCanSelectNextPage)
                {
                    return;
                }
                _xwingVsTieFighterFolderTextCanSelectNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XWingVsTieFighterFolderTextCanSelectNextPage)));
            }
        }

        private void SetPackageProperties()
        {
            // Package.json is the one required package file; an exception here aborts setup
            // through the Loaded handler's catch.
            SetupPackage package = Helpers.ReadJsonFile<SetupPackage>(PackageConfigFilePath);
            ValidateXWingDirectory = package.ValidateXWingDirectory;
            ValidateTieFighterDirectory = package.ValidateTieFighterDirectory;
            ValidateXWingVsTieFighterDirectory = package.ValidateXWingVsTieFighterDirectory;
            RemoveTitlePage = package.RemoveTitlePage;
            RemoveLicensePage = package.RemoveLicensePage;
            RemoveInformationPage = package.RemoveInformationPage;

            PackageCompany = package.Company;
            PackageName = package.Name;
            PackageNameShort = package.NameShort;
            PackageTitle = package.Title;
            PackageTitleCompleted = package.TitleCompleted;
            PackageVersion = package.Version;
            PackageVersionDate = package.VersionDate;
            PackageGuiText = package.GuiText;
            SetupRequirements = package.Requirements;
            // At load time FolderTextCanSelectNextPage is still false, so this call only empties
            // the panel and disables the requirements page. The real check happens once a valid
            // destination is set.
            BuildPackageRequirementsPanel(SetupRequirements);
            // Must run before SetPackageGroupsBinding, which looks up item keys among the boxes
            // created here.
            BuildPackageGroupsPanel(package.Groups);

            createDesktopShortcutsButton.Visibility = package.ShowCreateDesktopShortcutsButton ? Visibility.Visible : Visibility.Collapsed;
            componentsLogButton.Visibility = package.ShowComponentsLogButton ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Rebuilt from scratch on each call. The page is disabled first so that it stays blocked
        /// while there is no valid destination. Example: with three requirements where the second
        /// fails, three boxes are added, the second is red with an unchecked box, and the page
        /// cannot advance. An empty list leaves hasAllRequiredVersions true and enables the page.
        /// </summary>
        private void BuildPackageRequirementsPanel(List<SetupRequirement> requirements)
        {
            setupRequirementsPage.CanSelectNextPage = false;
            setupRequirementsPanel.Children.Clear();
            if (!FolderTextCanSelectNextPage)
            {
                return;
            }
            bool hasAllRequiredVersions = true;
            foreach (SetupRequirement requirement in requirements)
            {
                // Every requirement is evaluated and shown, even after one fails, so the user sees
                // the full list of problems at once.
                bool requirementIsValid = requirement.IsValid(FolderText);
                if (!requirementIsValid)
                {
                    hasAllRequiredVersions = false;
                }
                GroupBox groupBox = new GroupBox
                {
                    Style = new Style(typeof(GroupBox))
                };
                setupRequirementsPanel.Children.Add(groupBox);
                if (!requirementIsValid)
                {
                    groupBox.Foreground = Brushes.Red;
                }
                if (!string.IsNullOrEmpty(requirement.Name))
                {
                    groupBox.Header = new Run
                    {
                        Text = requirement.Name,
                        FontWeight = FontWeights.Bold
                    };
                }

                DockPanel dockPanel = new DockPanel();
                groupBox.Content = dockPanel;

                // The checkbox is disabled, so it only displays the result and the user cannot
                // tick a requirement as met.
                CheckBox checkBox = new CheckBox
                {
                    Style = new Style(typeof(CheckBox)),
                    Margin = new Thickness(10),
                    IsEnabled = false,
                    IsChecked = requirementIsValid
                };
                // The checkbox is docked right and added before the text block, so the text, as
                // the last child, fills the remaining width and wraps.
                checkBox.SetValue(DockPanel.DockProperty, Dock.Right);
                dockPanel.Children.Add(checkBox);

                TextBlock textBlock = new TextBlock
                {
                    Margin = new Thickness(10),
                    TextWrapping = TextWrapping.Wrap,
                    Text = requirement.Description
                };
                dockPanel.Children.Add(textBlock);
            }
            setupRequirementsPage.CanSelectNextPage = hasAllRequiredVersions;
        }
        /// <summary>
        /// One GroupBox per group, with its VisibilityKey kept in Tag so SetPackageGroupsBinding
        /// can nest it under the item whose key matches. Groups keyed "hide" (any case) start
        /// collapsed and act only as containers. Each item's Tag holds its key, which Wizard_Finish
        /// returns with the item's name.
        /// </summary>
        private void BuildPackageGroupsPanel(List<SetupGroup> groups)
        {
            foreach (var group in groups)
            {
                GroupBox groupBox = new GroupBox {
                    Style = new Style(typeof(GroupBox)),
                    Tag = group.VisibilityKey
                };
                if (string.Equals(group.VisibilityKey, "hide", StringComparison.OrdinalIgnoreCase))
                {
                    groupBox.Visibility = Visibility.Collapsed;
                }
                packageGroupsPanel.Children.Add(groupBox);

                if (!string.IsNullOrEmpty(group.Name))
                {
                    groupBox.Header = new Run {
                        Text = group.Name,
                        FontWeight = FontWeights.Bold
                    };
                }

                StackPanel groupStackPanel = new StackPanel();
                groupBox.Content = groupStackPanel;

                foreach (var item in group.Items)
                {
                    TextBlock nameTextBlock = new TextBlock {
                        Text = item.Name,
                        ToolTip = item.Description,
                        TextWrapping = TextWrapping.Wrap,
                    };
                    // Fixed items are disabled, and by default a disabled element shows no
                    // tooltip, so this keeps descriptions readable on them.
                    ToolTipService.SetShowOnDisabled(nameTextBlock, true);
                    StackPanel itemStackPanel = new StackPanel();
                    itemStackPanel.Children.Add(nameTextBlock);

                    TextBlock itemDescriptionTextBlock = null;
                    if (item.IsDescriptionVisible)
                    {
                        itemDescriptionTextBlock = new TextBlock {
                            Text = item.Description,
                            TextWrapping = TextWrapping.Wrap
                        };
                        itemStackPanel.Children.Add(itemDescriptionTextBlock);
                    }

                    ToggleButton itemBox;
                    // Switch groups use radio buttons, which in WPF uncheck their siblings within
                    // the same parent panel, so only one item per switch group can be chosen.
                    if (group.IsSwitch)
                    {
                        itemBox = new RadioButton
                        {
                            Style = new Style(typeof(RadioButton)),
                            Tag = item.Key,
                            Content = itemStackPanel,
                            ToolTip = item.Description,
                            IsEnabled = !item.IsFixed,
                            FontWeight = item.IsFixed ? FontWeights.Bold : FontWeights.Normal
                        };
                        ToolTipService.SetShowOnDisabled(itemBox, true);
                        groupStackPanel.Children.Add(itemBox);
                        // Checked only after the radio button is added to the panel, so the usual
                        // sibling unchecking already applies within this group.
                        itemBox.IsChecked = !item.IsFixed && item.IsSelected;
                    }
                    else
                    {
                        itemBox = new CheckBox
                        {
                            Style = new Style(typeof(CheckBox)),
                            Tag = item.Key,
                            Content = itemStackPanel,
                            ToolTip = item.Description,
                            IsChecked = item.IsSelected,
                            IsEnabled = !item.IsFixed
                        };
                        ToolTipService.SetShowOnDisabled(itemBox, true);
                        groupStackPanel.Children.Add(itemBox);
                    }

                    if (itemDescriptionTextBlock != null)
                    {
                        var descriptionVisibilityBinding = new Binding("IsChecked")
                        {
                            Source = itemBox,
                            Converter = _visibilityConverter,
                        };
                        // The description only shows while its item is checked, following the
                        // shared converter.
                        itemDescriptionTextBlock.SetBinding(VisibilityProperty, descriptionVisibilityBinding);
                    }
                }
            }
        }
        /// <summary>
        /// For each group whose VisibilityKey matches an item key, the group box is moved into that
        /// item's content and its visibility is tied to the item. ToList takes a snapshot because
        /// boxes are removed from packageGroupsPanel during the loop. Example: group "Effects" with
        /// key "hd", where group "Graphics" holds an item keyed "hd", ends up below that item's
        /// name and description.
        /// </summary>
        private void SetPackageGroupsBinding()
        {
            foreach (GroupBox groupBox in packageGroupsPanel.Children.OfType<GroupBox>().ToList())
            {
                string visibilityKey = (string)groupBox.Tag;
                if (!string.IsNullOrEmpty(visibilityKey))
                {
                    // Get the togglebutton by key.
                    ToggleButton toggleButton = GetItemBoxByTag(visibilityKey, packageGroupsPanel);
                    if (toggleButton != null)
                    {
                        // Get the groupbox that contains the togglebutton.
                        GroupBox toggleButtonGroupBox = GetItemBoxGroup(toggleButton);

                        // Replace TextBlock content with StackPanel content.
                        // (This is to allow grouping groupboxes under its togglebutton.)
                        if (toggleButton.Content is TextBlock nameTextBlock)
                        {
                            // Items built by BuildPackageGroupsPanel already hold a StackPanel;
                            // this branch only wraps an item whose content is a bare TextBlock.
                            StackPanel stackPanel = new StackPanel();
                            toggleButton.Content = stackPanel;
                            stackPanel.Children.Add(nameTextBlock);
                        }
                        if (toggleButton.Content is StackPanel itemStackPanel)
                        {
                            // First, remove the child group (it was added previously to
                            // the parent group header).
                            packageGroupsPanel.Children.Remove(groupBox);

                            // Then, add the child group to the togglebutton content.
                            itemStackPanel.Children.Add(groupBox);
                            var margin = groupBox.Margin;
                            // The nested box's left margin is pulled in by twice the toggle's font
                            // size. For example, with FontSize 12 and a margin Left of 0, the
                            // result is -24.
                            margin.Left -= (toggleButton.FontSize * 2);
                            groupBox.Margin = margin;
                        }

                        // This allows changing the visibility of a childgroup displayed as a togglebutton header,
                        // (this is to allow displaying/hiding the full childgroup).
                        MultiBinding groupBoxVisibilityMultiBinding = new MultiBinding
                        {
                            Converter = CheckedVisibilityConverter.Default
                        };
                        // First binding check: Group is visible or not (groups set as hide are groups that have toggle buttons setup as group headers).
                        groupBoxVisibilityMultiBinding.Bindings.Add(new Binding("Visibility") { Source = toggleButtonGroupBox });
                        // Second binding check: Is the associated toggle button checked or not.
                        groupBoxVisibilityMultiBinding.Bindings.Add(new Binding("IsChecked") { Source = toggleButton });
                        // Visibility now comes from CheckedVisibilityConverter, fed with the
                        // owning group's Visibility and the toggle's IsChecked. Wizard_Finish
                        // later relies on this value when it decides whether to collect the nested
                        // group.
                        groupBox.SetBinding(VisibilityProperty, groupBoxVisibilityMultiBinding);
                    }
                }
            }
        }
        /// <summary>
        /// Searches depth first and returns the first toggle whose Tag equals the key, using
        /// case-sensitive matching, or null. Every child of a group's StackPanel is cast to
        /// ToggleButton, so those panels must hold only item buttons, as built above. Nested item
        /// panels are searched only through their GroupBox children.
        /// </summary>
        private ToggleButton GetItemBoxByTag(string tag, StackPanel groupsPanel)
        {
            foreach (GroupBox groupBox in groupsPanel.Children.OfType<GroupBox>())
            {
                if (groupBox.Content is StackPanel groupStackPanel)
                {
                    foreach (ToggleButton groupItemBox in groupStackPanel.Children)
                    {
                        if ((string)groupItemBox.Tag == tag)
                        {
                            return groupItemBox;
                        }
                        if (groupItemBox.Content is StackPanel itemStackPanel)
                        {
                            ToggleButton groupItemChildBox = GetItemBoxByTag(tag, itemStackPanel);
                            if (groupItemChildBox != null)
                            {
                                return groupItemChildBox;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Walks up two levels, from the item to its group's StackPanel and then to that GroupBox.
        /// It returns null for any other layout.
        /// </summary>
        private GroupBox GetItemBoxGroup(ToggleButton itemBox)
        {
            if (itemBox.Parent is StackPanel itemBoxParent)
            {
                if (itemBoxParent.Parent is GroupBox itemBoxParentGroup)
                {
                    return itemBoxParentGroup;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs on each entry to the destination page. Whenever a stored folder exists, it
        /// overwrites FolderText, including a suggested path or the user's earlier choice, and
        /// triggers full validation again.
        /// </summary>
        private void SetDefaultDestinationFolder()
        {
            string destinationFolder = XwaSettings.ReadDestinationFolder();
            if (string.IsNullOrEmpty(destinationFolder))
            {
                return;
            }
            FolderText = destinationFolder;
        }

        /// <summary>
        /// Fills the X-Wing box only when the flag is on, the box is empty, a destination is
        /// entered, that install names an X-Wing folder and the folder passes detection. A stored
        /// path that fails detection is skipped, so no warning appears for a value the user never
        /// chose.
        /// </summary>
        private void SetDefaultXWingFolder()
        {
            if (!ValidateXWingDirectory)
            {
                return;
            }
            if (!string.IsNullOrEmpty(XWingFolderText))
            {
                return;
            }
            string destinationFolder = FolderText;
            if (string.IsNullOrEmpty(destinationFolder))
            {
                return;
            }
            string xwingDirectory = XwaSettings.ReadXWingDirectorySetting(destinationFolder);
            if (string.IsNullOrEmpty(xwingDirectory))
            {
                return;
            }
            if (!XwaSettings.IsXWingDirectory(xwingDirectory))
            {
                return;
            }
            XWingFolderText = xwingDirectory;
        }
        /// <summary>
        /// Same guard sequence as SetDefaultXWingFolder, applied to the TIE Fighter folder and its
        /// setting.
        /// </summary>
        private void SetDefaultTieFighterFolder()
        {
            if (!ValidateTieFighterDirectory)
            {
                return;
            }
            if (!string.IsNullOrEmpty(TieFighterFolderText))
            {
                return;
            }
            string destinationFolder = FolderText;
            if (string.IsNullOrEmpty(destinationFolder))
            {
                return;
            }
            string tieDirectory = XwaSettings.ReadTieFighterDirectorySetting(destinationFolder);
            if (string.IsNullOrEmpty(tieDirectory))
            {
                return;
            }
            if (!XwaSettings.IsTieFighterDirectory(tieDirectory))
            {
                return;
            }
            TieFighterFolderText = tieDirectory;
        }
        /// <summary>
        /// Same guard sequence as SetDefaultXWingFolder, applied to the X-Wing vs TIE Fighter
        /// folder and its setting.
        /// </summary>
        private void SetDefaultXWingVsTieFighterFolder()
        {
            if (!ValidateXWingVsTieFighterDirectory)
            {
                return;
            }
            if (!string.IsNullOrEmpty(XWingVsTieFighterFolderText))
            {
                return;
            }
            string destinationFolder = FolderText;
            if (string.IsNullOrEmpty(destinationFolder))
            {
                return;
            }
            string xvtDirectory = XwaSettings.ReadXWingVsTieFighterDirectorySetting(destinationFolder);
            if (string.IsNullOrEmpty(xvtDirectory))
            {
                return;
            }
            if (!XwaSettings.IsXWingVsTieFighterDirectory(xvtDirectory))
            {
                return;
            }
            XWingVsTieFighterFolderText = xvtDirectory;
        }

        /// <summary>
        /// Each of the three overrides applies only when its bitmap exists in the package. The
        /// brushes are frozen after being set, and a frozen Freezable throws if changed, so this
        /// can only run once per window.
        /// </summary>
        private void LoadModernWizardImageResource()
        {
            if (FileExists(ModernWizardImageFilePath))
            {
                var brush = (ImageBrush)Resources["modernwizardimage2"];
                var img = LoadBitmapImage(ModernWizardImageFilePath);
                brush.ImageSource = img;
                brush.ImageSource.Freeze();
                // The viewport uses the bitmap's pixel size, while the canvases below are sized
                // from Width and Height, which are in device-independent units. The two differ for
                // bitmaps not stored at 96 DPI.
                brush.Viewport = new Rect(0, 0, img.PixelWidth, img.PixelHeight);
                brush.Freeze();
            }

            if (FileExists(ModernHeaderImageFilePath))
            {
                var brush = (VisualBrush)Resources["modernwizardimage"];
                var stackPanel = (StackPanel)brush.Visual;
                // The VisualBrush's StackPanel is expected to hold the header canvas first and the
                // wizard canvas second; other children are left alone.
                if (stackPanel.Children[0] is Canvas canvasHeaderImage)
                {
                    var img = LoadBitmapImage(ModernHeaderImageFilePath);
                    canvasHeaderImage.Width = img.Width;
                    canvasHeaderImage.Height = img.Height;
                    if (canvasHeaderImage.Background is ImageBrush canvasHeaderImageBackgroundBrush)
                    {
                        canvasHeaderImageBackgroundBrush.ImageSource = img;
                        canvasHeaderImageBackgroundBrush.ImageSource.Freeze();
                        canvasHeaderImageBackgroundBrush.Freeze();
                    }
                }
            }

            if (FileExists(ModernWizardImageFilePath))
            {
                var brush = (VisualBrush)Resources["modernwizardimage"];
                var stackPanel = (StackPanel)brush.Visual;
                if (stackPanel.Children[1] is Canvas canvasWizardImage)
                {
                    // The wizard bitmap is decoded again here, so this canvas gets its own
                    // BitmapImage separate from the one in the first block.
                    var img = LoadBitmapImage(ModernWizardImageFilePath);
                    canvasWizardImage.Width = img.Width;
                    canvasWizardImage.Height = img.Height;
                    if (canvasWizardImage.Background is ImageBrush canvasWizardImageBackgroundBrush)
                    {
                        canvasWizardImageBackgroundBrush.ImageSource = img;
                        canvasWizardImageBackgroundBrush.ImageSource.Freeze();
                        canvasWizardImageBackgroundBrush.Freeze();
                    }
                }
            }
        }

        /// <summary>
        /// Lookup precedence: the package archive if one is open, else the package folder, else a
        /// path relative to the current directory. LoadBitmapImage, LoadLicense and LoadReadme open
        /// files with the same precedence.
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
                    using (Stream tempStream = MainCore.PackageArchive.OpenEntryByName(path))
                    {
                        // The archive entry is copied into a MemoryStream rewound to position 0,
                        // so the decoder gets a seekable stream that no longer depends on the
                        // archive entry.
                        stream = new MemoryStream();
                        tempStream.CopyTo(stream);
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
                BitmapImage img = new BitmapImage
                {
                    CacheOption = BitmapCacheOption.OnLoad
                };
                img.BeginInit();
                img.StreamSource = stream;
                img.EndInit();
                return img;
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Skipped when the license page is removed or License.rtf is missing. Otherwise the RTF
        /// replaces the text box's selection, which in a fresh box is its empty document. An
        /// unreadable file throws into the Loaded handler's catch.
        /// </summary>
        private void LoadLicense()
        {
            if (RemoveLicensePage)
            {
                return;
            }
            if (!FileExists(LicenseFilePath))
            {
                return;
            }
            Stream stream;
            if (MainCore.HasPackagePath)
            {
                if (MainCore.PackageArchive != null)
                {
                    stream = MainCore.PackageArchive.OpenEntryByName(LicenseFilePath);
                }
                else
                {
                    stream = File.OpenRead(Path.Combine(MainCore.PackagePath, LicenseFilePath));
                }
            }
            else
            {
                stream = File.OpenRead(LicenseFilePath);
            }
            try
            {
                licenseTextBox.Selection.Load(stream, DataFormats.Rtf);
            }
            finally
            {
                stream?.Dispose();
            }
        }
        /// <summary>
        /// Same source precedence and RTF loading as LoadLicense, for Readme.rtf on the information
        /// page, skipped when that page is removed.
        /// </summary>
        private void LoadReadme()
        {
            if (RemoveInformationPage)
            {
                return;
            }
            if (!FileExists(ReadmeFilePath))
            {
                return;
            }
            Stream stream;
            if (MainCore.HasPackagePath)
            {
                if (MainCore.PackageArchive != null)
                {
                    stream = MainCore.PackageArchive.OpenEntryByName(ReadmeFilePath);
                }
                else
                {
                    stream = File.OpenRead(Path.Combine(MainCore.PackagePath, ReadmeFilePath));
                }
            }
            else
            {
                stream = File.OpenRead(ReadmeFilePath);
            }
            try
            {
                readmeTextBox.Selection.Load(stream, DataFormats.Rtf);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        private const string LicenseFilePath = "License.rtf";
        private const string ReadmeFilePath = "Readme.rtf";
        private const string PackageConfigFilePath = "Package.json";

        private void InitWizard()
        {
            string destinationFolder = XwaSettings.ReadDestinationFolderFromCurrentDirectory();

            // The components log starts checked only when the current directory resolves to a
            // destination folder; a null result leaves it unchecked.
            componentsLogButton.IsChecked = (destinationFolder != null);
            createDesktopShortcutsButton.IsChecked = false;

            // The default chain must exist before the shortcut relinks the information page, and
            // both must come before pages are removed.
            InitWizardPages();
            InitWizardCurrentDirectory();
            InitWizardRemovePages();

            if (!string.IsNullOrEmpty(MainCore.PackageSuggestedInstallPath))
            {
                // Assigned last, so it is validated against the final page setup. A stored
                // destination read later on entering the destination page still replaces it.
                FolderText = MainCore.PackageSuggestedInstallPath;
            }
        }
        /// <summary>
        /// Chains destination → enabled folder pages → requirements → components, with back links.
        /// Example: with only the TIE Fighter flag and two requirements, the chain is
        /// destinationFolder → tieFighterFolder → setupRequirements → components, and components
        /// links back to setupRequirements. With no optional pages, destination and components link
        /// directly.
        /// </summary>
        private void InitWizardPages()
        {
            List<WizardPage> pages = new List<WizardPage>();
            if (ValidateXWingDirectory)
            {
                pages.Add(xwingFolderPage);
            }
            if (ValidateTieFighterDirectory)
            {
                pages.Add(tieFighterFolderPage);
            }
            if (ValidateXWingVsTieFighterDirectory)
            {
                pages.Add(xwingVsTieFighterFolderPage);
            }
            if (SetupRequirements.Count > 0)
            {
                pages.Add(setupRequirementsPage);
            }

            if (pages.Count == 0)
            {
                destinationFolderPage.NextPage = componentsPage;
                componentsPage.PreviousPage = destinationFolderPage;
            }
            else
            {
                destinationFolderPage.NextPage = pages[0];

                for (int i = 0; i < pages.Count; i++)
                {
                    // Set previous page.
                    if (i == 0)
                    {
                        pages[i].PreviousPage = destinationFolderPage;
                    }
                    else
                    {
                        pages[i].PreviousPage = pages[i - 1];
                    }
                    // Set next page.
                    if (i == pages.Count - 1)
                    {
                        pages[i].NextPage = componentsPage;
                    }
                    else
                    {
                        pages[i].NextPage = pages[i + 1];
                    }
                }
                componentsPage.PreviousPage = pages[pages.Count - 1];
            }
        }
        /// <summary>
        /// When the current directory is already a usable install, the information page links
        /// straight to components, bypassing destination, folder and requirement pages. It applies
        /// only if every enabled companion reference is valid and every requirement passes, checked
        /// against that directory.
        /// </summary>
        private void InitWizardCurrentDirectory()
        {
            string destinationFolder = XwaSettings.ReadDestinationFolderFromCurrentDirectory();
            if (string.IsNullOrEmpty(destinationFolder))
            {
                return;
            }
            if (ValidateXWingDirectory)
            {
                if (!XwaSettings.DoesXWADirectoryReferenceValidXWingDirectory(destinationFolder))
                {
                    return;
                }
            }
            if (ValidateTieFighterDirectory)
            {
                if (!XwaSettings.DoesXWADirectoryReferenceValidTieFighterDirectory(destinationFolder))
                {
                    return;
                }
            }
            if (ValidateXWingVsTieFighterDirectory)
            {
                if (!XwaSettings.DoesXWADirectoryReferenceValidXWingVsTieFighterDirectory(destinationFolder))
                {
                    return;
                }
            }
            if (SetupRequirements.Count > 0)
            {
                bool hasAllRequiredVersions = true;
                foreach (SetupRequirement requirement in SetupRequirements)
                {
                    // All requirements are evaluated without stopping at the first failure; any
                    // failure cancels the shortcut.
                    bool requirementIsValid = requirement.IsValid(destinationFolder);
                    if (!requirementIsValid)
                    {
                        hasAllRequiredVersions = false;
                    }
                }
                if (!hasAllRequiredVersions)
                {
                    return;
                }
            }
            informationPage.NextPage = componentsPage;
            componentsPage.PreviousPage = informationPage;
            if (SkipReadmePage)
            {
                licenseAcceptButton.IsChecked = true;
                // Jumping here is why the Loaded handler checks for componentsPage as the current
                // page and loads defaults directly.
                wizard.CurrentPage = componentsPage;
            }
        }
        private void InitWizardRemovePages()
        {
            if (RemoveTitlePage)
            {
                WizardHelpers.RemovePage(wizard, titlePage);
            }
            if (RemoveLicensePage)
            {
                WizardHelpers.RemovePage(wizard, licensePage);
            }
            if (RemoveInformationPage)
            {
                WizardHelpers.RemovePage(wizard, informationPage);
            }
        }
        /// <summary>
        /// Returns the first TextBlock of the item's content, which is the item name even after
        /// nested groups are appended below it. Returns an empty string for any other content.
        /// </summary>
        private string GetItemName(ToggleButton itemBox)
        {
            if (itemBox.Content is TextBlock contentTextBlock)
            {
                return contentTextBlock.Text;
            }
            if (itemBox.Content is StackPanel contentStackPanel)
            {
                if (contentStackPanel.Children.Count >= 1)
                {
                    if (contentStackPanel.Children[0] is TextBlock nameTextBlock)
                    {
                        return nameTextBlock.Text;
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Collects checked items depth first, each parent item before its nested groups. Groups
        /// keyed "hide" are always walked because they only hold header items; any other group
        /// counts only while its Visibility is Visible, which for nested groups follows their
        /// binding. Example: group "Graphics" with a checked item keyed "hd" named "HD Textures"
        /// adds ("hd", "Graphics - HD Textures").
        /// </summary>
        private void WizardFinishAddItems(List<Tuple<string, string>> items, StackPanel groupsPanel)
        {
            foreach (GroupBox groupBox in groupsPanel.Children.OfType<GroupBox>())
            {
                // Process the changes only if the group is a header group or is visible.
                if (string.Equals((string)groupBox.Tag, "hide", StringComparison.OrdinalIgnoreCase) || groupBox.Visibility == Visibility.Visible)
                {
                    string groupKey = string.Empty;
                    if (groupBox.Header is Run groupRun)
                    {
                        groupKey = groupRun.Text;
                    }

                    if (groupBox.Content is StackPanel groupStackPanel)
                    {
                        // Each child is cast to ToggleButton, so group panels must hold only item
                        // buttons, as BuildPackageGroupsPanel creates them.
                        foreach (ToggleButton groupItemBox in groupStackPanel.Children)
                        {
                            if (groupItemBox.IsChecked.GetValueOrDefault())
                            {
                                string itemKey = (string)groupItemBox.Tag;
                                string itemName = GetItemName(groupItemBox);
                                if (!string.IsNullOrEmpty(groupKey))
                                {
                                    itemName = groupKey + " - " + itemName;
                                }
                                items.Add(Tuple.Create(itemKey, itemName));

                                // Recursion happens only under checked items, so groups nested
                                // under an unchecked item never add entries, whatever their own
                                // checkboxes show.
                                if (groupItemBox.Content is StackPanel itemStackPanel)
                                {
                                    WizardFinishAddItems(items, itemStackPanel);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes a snapshot of the selection. Paths are copied as entered, so disabled companion
        /// folders come through null. IsChecked.Value expects both option buttons to hold true or
        /// false, as InitWizard sets them. IsSelectedResultSet is set last, once every result is
        /// assigned.
        /// </summary>
        private void Wizard_Finish(object sender, CancelRoutedEventArgs e)
        {
            List<Tuple<string, string>> selectedItems = new List<Tuple<string, string>>();
            WizardFinishAddItems(selectedItems, packageGroupsPanel);

            SelectedInstallPath = FolderText;
            XWingInstallPath = XWingFolderText;
            TieFighterInstallPath = TieFighterFolderText;
            XWingVsTieFighterInstallPath = XWingVsTieFighterFolderText;
            SelectedPackageItems = selectedItems;
            LogSelectedComponents = componentsLogButton.IsChecked.Value;
            CreateDesktopShortcuts = createDesktopShortcutsButton.IsChecked.Value;
            IsSelectedResultSet = true;
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Previously saved installation path (Folder TextBox).
            string savedInstallPath = FolderText;

            // Select the folder to copy to in Browse for Folder Dialog.
            var dialog = new FolderBrowserForWPF.Dialog
            {
                Title = "Select the folder to " + PackageGuiText.InstallTextLower + " the " + PackageName + " in:",
            };
            // The suggested path is only a starting point; an existing current FolderText folder
            // below takes priority.
            if (!string.IsNullOrEmpty(MainCore.PackageSuggestedInstallPath))
            {
                dialog.FileName = MainCore.PackageSuggestedInstallPath + "\\";
            }
            if (Directory.Exists(savedInstallPath))
            {
                dialog.FileName = savedInstallPath + "\\";
            }
            if (dialog.ShowDialog() ?? false)
            {
                // The assignment runs full validation, which may show the Steam prompt before
                // control returns here.
                FolderText = dialog.FileName;

                // Make sure that the file/directory exists and is valid for install.
                if (!string.IsNullOrEmpty(FolderTextError))
                {
                    MessageBox.Show(this, FolderTextError, Title);
                    // Restoring the previous path re-runs validation, since FolderText has no
                    // equality check, so an earlier warning comes back as it was.
                    FolderText = savedInstallPath;
                    return;
                }
            }
        }
        /// <summary>
        /// Acts only when the destination exists as a folder. The callback assigns the new folder
        /// to FolderText, which validates it like a typed path.
        /// </summary>
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            string srcDir = FolderText;
            if (!Directory.Exists(srcDir))
            {
                return;
            }
            FolderHelpers.CopyFolderDialog(
                srcDir,
                busyIndicator,
                (string value) =>
                {
                    FolderText = value;
                }
            );
        }
        private void XWingOpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Previously saved installation path (X-Wing Folder TextBox).
            string savedInstallPath = XWingFolderText;

            // Select the folder to copy to in Browse for Folder Dialog.
            var dialog = new FolderBrowserForWPF.Dialog
            {
                Title = "Select the folder in which X-Wing is " + PackageGuiText.InstalledTextLower + ":",
            };
            // Unlike the destination dialog, there is no suggested path here; the dialog starts at
            // the current X-Wing folder only if it exists.
            if (Directory.Exists(savedInstallPath))
            {
                dialog.FileName = savedInstallPath + "\\";
            }
            if (dialog.ShowDialog() ?? false)
            {
                XWingFolderText = dialog.FileName;

                // Make sure that the file/directory exists and is valid for install.
                if (!string.IsNullOrEmpty(XWingFolderTextError))
                {
                    MessageBox.Show(this, XWingFolderTextError, Title);
                    // Reassigning the previous value goes through the setter's equality check,
                    // which re-validates it only if it differs from the rejected path.
                    XWingFolderText = savedInstallPath;
                    return;
                }
            }
        }
        private void TieFighterOpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Previously saved installation path (TIE Fighter Folder TextBox).
            string savedInstallPath = TieFighterFolderText;

            // Select the folder to copy to in Browse for Folder Dialog.
            var dialog = new FolderBrowserForWPF.Dialog
            {
                Title = "Select the folder in which TIE Fighter is " + PackageGuiText.InstalledTextLower + ":",
            };
            if (Directory.Exists(savedInstallPath))
            {
                dialog.FileName = savedInstallPath + "\\";
            }
            if (dialog.ShowDialog() ?? false)
            {
                // Same pick, validate and revert flow as the X-Wing button, for the TIE Fighter
                // folder.
                TieFighterFolderText = dialog.FileName;

                // Make sure that the file/directory exists and is valid for install.
                if (!string.IsNullOrEmpty(TieFighterFolderTextError))
                {
                    MessageBox.Show(this, TieFighterFolderTextError, Title);
                    TieFighterFolderText = savedInstallPath;
                    return;
                }
            }
        }
        private void XWingVsTieFighterOpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Previously saved installation path (X-Wing vs TIE Fighter Folder TextBox).
            string savedInstallPath = XWingVsTieFighterFolderText;

            // Select the folder to copy to in Browse for Folder Dialog.
            var dialog = new FolderBrowserForWPF.Dialog
            {
                Title = "Select the folder in which X-Wing vs TIE Fighter is " + PackageGuiText.InstalledTextLower + ":",
            };
            if (Directory.Exists(savedInstallPath))
            {
                dialog.FileName = savedInstallPath + "\\";
            }
            if (dialog.ShowDialog() ?? false)
            {
                // Same pick, validate and revert flow as the X-Wing button, for the X-Wing vs TIE
                // Fighter folder.
                XWingVsTieFighterFolderText = dialog.FileName;

                // Make sure that the file/directory exists and is valid for install.
                if (!string.IsNullOrEmpty(XWingVsTieFighterFolderTextError))
                {
                    MessageBox.Show(this, XWingVsTieFighterFolderTextError, Title);
                    XWingVsTieFighterFolderText = savedInstallPath;
                    return;
                }
            }
        }

        /// <summary>
        /// When a license or readme box becomes visible, it takes keyboard focus and its caret
        /// moves to the document start, so the text shows from the top and the keyboard scrolls it
        /// at once.
        /// </summary>
        private void RichTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var rtb = (RichTextBox)sender;
                rtb.Focus();
                Keyboard.Focus(rtb);
                rtb.CaretPosition = rtb.CaretPosition.DocumentStart;
            }
        }
        private void RichTextBox_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hyperlinks in the RTF documents open through the operating system using the link's
            // full URI text.
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }
    }
}
