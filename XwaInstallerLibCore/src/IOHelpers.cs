using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace XwaInstallerLibCore
{
    static class IOHelpers
    {
        /// <summary>
        /// Free bytes of the drive that holds path.
        /// </summary>
        public static long GetDirectoryAvailableSpace(string path)
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            return drive.AvailableFreeSpace;
        }

        /// <summary>
        /// Finds an entry by its full name in any case, with '/' and '\' alike. Returns null when
        /// there is none.
        /// </summary>
        public static ZipArchiveEntry GetEntryByName(this ZipArchive archive, string name)
        {
            string entryName = name.Replace('\\', '/');
            return archive.Entries.FirstOrDefault(entry =>
                string.Equals(entry.FullName.Replace('\\', '/'), entryName, StringComparison.OrdinalIgnoreCase));
        }

        public static Stream OpenEntryByName(this ZipArchive archive, string name)
        {
            return archive.GetEntryByName(name)?.Open();
        }
    }
}
