/*
 * Finds and records game folders. Each game is recognised by the presence of its executable in a
 * folder, and the XWA folder is taken from the current directory or else from the registry. The
 * paths of the other three games are stored in a small text file inside the XWA folder; reads take
 * the first matching key, and each write rewrites the whole file. It also derives the installer's
 * own path, name and size from args[0], and sums the unpacked size of package zips through
 * MainCore.OpenPackageFile, so results depend on whether MainCore was given a package path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;

namespace XwaInstallerLibCore
{
    static class XwaSettings
    {
        private const string XwaExeFileName = "XwingAlliance.exe";

        /// <summary>
        /// Length of XwingAlliance.exe once updated to version 2.02 (assumed).
        /// </summary>
        private const long XwaExeVersion202Length = 3276800;

        private const string XWingExeFileName = "XWING95.EXE";
        private const string TieFighterExeFileName = "TIE95.EXE";
        private const string XWingVsTieFighterExeFileName = "Z_XVT__.EXE";

        /// <summary>
        /// Where the game's installer records its folder (assumed).
        /// </summary>
        private const string XwaRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\LucasArts Entertainment Company LLC\X-Wing Alliance\v1.0";
        private const string XwaRegistryValue = "Install Path";

        /// <summary>
        /// Kept in the XWA folder, one "Key = path" line per game.
        /// </summary>
        private const string SettingsFileName = "XwaInstaller.txt";
        private const string XWingSettingKey = "XWingDirectory";
        private const string TieFighterSettingKey = "TieFighterDirectory";
        private const string XWingVsTieFighterSettingKey = "XWingVsTieFighterDirectory";

        public static bool IsXWADirectory(string directory)
        {
            // Only the file's presence is checked, not its content.
            return File.Exists(Path.Combine(directory, XwaExeFileName));
        }

        public static bool IsXWAExeVersion202(string directory)
        {
            // Only the exact byte length is compared, so any other length gives false. A missing
            // file makes FileInfo.Length throw rather than return false.
            return new FileInfo(Path.Combine(directory, XwaExeFileName)).Length == XwaExeVersion202Length;
        }

        public static bool IsXWingDirectory(string directory)
        {
            // The other games are recognised the same way, each by its own executable.
            return File.Exists(Path.Combine(directory, XWingExeFileName));
        }

        public static bool IsTieFighterDirectory(string directory)
        {
            return File.Exists(Path.Combine(directory, TieFighterExeFileName));
        }

        public static bool IsXWingVsTieFighterDirectory(string directory)
        {
            return File.Exists(Path.Combine(directory, XWingVsTieFighterExeFileName));
        }

        /// <summary>
        /// True when a segment of the path is "steamapps", in any case.
        /// </summary>
        public static bool IsSteamDirectory(string directory)
        {
            // Example: D:\Steam\SteamApps\common\Game gives true; a folder named steamapps2 does
            // not, as whole segments are compared.
            return directory.Split('\\', '/').Any(part => string.Equals(part, "steamapps", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The current directory when it is an XWA folder, as the wizard's current-directory shortcut
        /// checks it, else the game's install folder from the registry, or null.
        /// </summary>
        public static string ReadDestinationFolder()
        {
            // The registry is read only when the current directory is not an XWA folder. A missing
            // key or value, or a value that is not a string, yields null.
            return ReadDestinationFolderFromCurrentDirectory() ?? Registry.GetValue(XwaRegistryKey, XwaRegistryValue, null) as string;
        }

        public static string ReadDestinationFolderFromCurrentDirectory()
        {
            string directory = Directory.GetCurrentDirectory();
            return IsXWADirectory(directory) ? directory : null;
        }

        public static string ReadXWingDirectorySetting(string xwaDirectory)
        {
            return ReadSetting(xwaDirectory, XWingSettingKey);
        }

        public static string ReadTieFighterDirectorySetting(string xwaDirectory)
        {
            return ReadSetting(xwaDirectory, TieFighterSettingKey);
        }

        public static string ReadXWingVsTieFighterDirectorySetting(string xwaDirectory)
        {
            return ReadSetting(xwaDirectory, XWingVsTieFighterSettingKey);
        }

        public static void WriteXWingSettings(string xwaDirectory, string directory)
        {
            WriteSetting(xwaDirectory, XWingSettingKey, directory);
        }

        public static void WriteTieFighterSettings(string xwaDirectory, string directory)
        {
            WriteSetting(xwaDirectory, TieFighterSettingKey, directory);
        }

        public static void WriteXWingVsTieFighterSettings(string xwaDirectory, string directory)
        {
            WriteSetting(xwaDirectory, XWingVsTieFighterSettingKey, directory);
        }

        /// <summary>
        /// True only when the stored path is set and that folder holds the game's executable; a
        /// missing settings file also gives false.
        /// </summary>
        public static bool DoesXWADirectoryReferenceValidXWingDirectory(string xwaDirectory)
        {
            string directory = ReadXWingDirectorySetting(xwaDirectory);
            return !string.IsNullOrEmpty(directory) && IsXWingDirectory(directory);
        }

        public static bool DoesXWADirectoryReferenceValidTieFighterDirectory(string xwaDirectory)
        {
            string directory = ReadTieFighterDirectorySetting(xwaDirectory);
            return !string.IsNullOrEmpty(directory) && IsTieFighterDirectory(directory);
        }

        public static bool DoesXWADirectoryReferenceValidXWingVsTieFighterDirectory(string xwaDirectory)
        {
            string directory = ReadXWingVsTieFighterDirectorySetting(xwaDirectory);
            return !string.IsNullOrEmpty(directory) && IsXWingVsTieFighterDirectory(directory);
        }

        private static string GetSettingKey(string line)
        {
            // The key is the trimmed text before the first '='; a line without '=' has a null key
            // and never matches.
            int index = line.IndexOf('=');
            return index == -1 ? null : line.Substring(0, index).Trim();
        }

        private static string ReadSetting(string xwaDirectory, string key)
        {
            string path = Path.Combine(xwaDirectory, SettingsFileName);
            if (!File.Exists(path))
            {
                return null;
            }

            // The first line with the key wins; later duplicates are ignored.
            string line = File.ReadAllLines(path).FirstOrDefault(t => GetSettingKey(t) == key);
            // Example: "XWingDirectory = C:\Games\XWing" gives "C:\Games\XWing", the text after
            // the first '=' trimmed.
            return line?.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Replaces the key's line and keeps the others.
        /// </summary>
        private static void WriteSetting(string xwaDirectory, string key, string value)
        {
            string path = Path.Combine(xwaDirectory, SettingsFileName);
            // Every line with this key is dropped, duplicates included, while lines without '='
            // are kept. The new line goes at the end, so a rewritten key moves to the bottom of
            // the file.
            var lines = File.Exists(path) ? File.ReadAllLines(path).Where(t => GetSettingKey(t) != key).ToList() : new List<string>();
            lines.Add(key + " = " + value);
            // Rewrites the whole file; this throws when the XWA folder is missing or cannot be
            // written.
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// The installer's full path, or null when a package path was given.
        /// </summary>
        public static string GetInstallerPath()
        {
            // Because of this, GetInstallerDirectory and GetInstallerName also give null, as the
            // Path methods return null for null, and GetInstallerLength gives 0.
            if (MainCore.HasPackagePath)
            {
                return null;
            }

            // args[0] is made absolute against the current directory.
            return Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
        }

        public static string GetInstallerDirectory()
        {
            return Path.GetDirectoryName(GetInstallerPath());
        }

        public static string GetInstallerName()
        {
            return Path.GetFileNameWithoutExtension(GetInstallerPath());
        }

        public static long GetInstallerLength()
        {
            string path = GetInstallerPath();
            return path == null ? 0 : new FileInfo(path).Length;
        }

        /// <summary>
        /// The summed uncompressed length of the entries of each item's Key + ".zip" that is found.
        /// </summary>
        public static long GetInstallerExtractedLength(List<Tuple<string, string>> items)
        {
            long length = 0;
            foreach (var item in items)
            {
                // Only Item1 is used here; an empty one is skipped.
                if (string.IsNullOrEmpty(item.Item1))
                {
                    continue;
                }

                // The zip is found wherever OpenPackageFile looks; a null stream means it was not
                // found and adds nothing.
                using (var stream = MainCore.OpenPackageFile(item.Item1 + ".zip"))
                {
                    if (stream == null)
                    {
                        continue;
                    }

                    using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                    {
                        // Sums each entry's uncompressed Length, not its compressed size; for
                        // example, entries of 1000 and 2500 bytes add 3500.
                        length += archive.Entries.Sum(entry => entry.Length);
                    }
                }
            }

            return length;
        }
    }
}
