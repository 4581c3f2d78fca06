using System;
using System.Diagnostics;
using System.IO;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// A file the XWA folder must hold. Path is relative to that folder. For FileVersion, Value is
    /// the lowest accepted version, for example "1.1.0.0".
    /// </summary>
    public class SetupRequirement
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public SetupRequirementMethod Method { get; set; }

        public string Path { get; set; }

        public string Value { get; set; }

        public bool IsValid(string xwaDirectory)
        {
            string filePath = System.IO.Path.Combine(xwaDirectory, Path);
            if (!File.Exists(filePath))
            {
                return false;
            }

            switch (Method)
            {
                case SetupRequirementMethod.FileExists:
                    return true;

                case SetupRequirementMethod.FileVersion:
                    // The version resource's four parts, compared as a Version.
                    var info = FileVersionInfo.GetVersionInfo(filePath);
                    var version = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
                    return version >= Version.Parse(Value);

                default:
                    return false;
            }
        }
    }
}
