namespace XwaInstallerLibCore
{
    /// <summary>
    /// A component. Key names its package file, Key + ".zip".
    /// </summary>
    public class SetupItem
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsDescriptionVisible { get; set; }

        public bool IsFixed { get; set; }

        public bool IsSelected { get; set; }
    }
}
