namespace XwaInstallerLibCore
{
    /// <summary>
    /// Read by name from Package.json through EnumJsonConverter.
    /// </summary>
    public enum SetupRequirementMethod
    {
        FileExists,
        FileVersion
    }
}
