namespace XwaInstallerLibCore
{
    /// <summary>
    /// Words of the windows that a package may change, for example "Activate" for "Install".
    /// </summary>
    public class SetupGuiText
    {
        public string SetupText { get; set; } = "Setup";

        public string SetupTextLower { get; set; } = "setup";

        public string InstallText { get; set; } = "Install";

        public string InstallTextLower { get; set; } = "install";

        public string InstallingText { get; set; } = "Installing";

        public string InstalledTextLower { get; set; } = "installed";
    }
}
