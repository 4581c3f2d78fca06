/*
 * Holds the settings a package declares for the installer as plain get-set properties: names and
 * version texts, the GUI texts, flags that turn on directory checks, backup, relaunch and optional
 * pages or buttons, and the lists of requirements and component groups.
 */
using System.Collections.Generic;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// The contents of Package.json. Every member may be left out: lists default to empty and
    /// GuiText to the default texts.
    /// </summary>
    public class SetupPackage
    {
        public string Name { get; set; }

        public string NameShort { get; set; }

        public string Company { get; set; }

        public string Title { get; set; }

        public string TitleCompleted { get; set; }

        public string Version { get; set; }

        public string VersionDate { get; set; }

        public SetupGuiText GuiText { get; set; } = new SetupGuiText();

        /// <summary>
        /// A bool that the file leaves out stays false, so every check and option is off by
        /// default.
        /// </summary>
        public bool ValidateXWingDirectory { get; set; }

        public bool ValidateTieFighterDirectory { get; set; }

        public bool ValidateXWingVsTieFighterDirectory { get; set; }

        public bool DisableBackup { get; set; }

        public bool EnableRelaunch { get; set; }

        public bool RemoveTitlePage { get; set; }

        public bool RemoveLicensePage { get; set; }

        public bool RemoveInformationPage { get; set; }

        public bool ShowCreateDesktopShortcutsButton { get; set; }

        public bool ShowComponentsLogButton { get; set; }

        public List<SetupRequirement> Requirements { get; set; } = new List<SetupRequirement>();

        public List<SetupGroup> Groups { get; set; } = new List<SetupGroup>();
    }
}
