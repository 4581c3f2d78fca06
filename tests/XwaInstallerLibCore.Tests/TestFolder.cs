/*
 * Gives each test class instance its own empty folder under the system temp directory and deletes
 * it, with everything in it, on Dispose. Create, CreateGame and CreateZip take paths relative to
 * Root, create any missing parent folders and return the full path, so tests can pass it straight
 * on.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace XwaInstallerLibCore.Tests
{
    /// <summary>
    /// A temporary folder, deleted at the end, with helpers that fill it.
    /// </summary>
    public class TestFolder : IDisposable
    {
        /// <summary>
        /// The length of an XwingAlliance.exe updated to version 2.02.
        /// </summary>
        public const long XwaExeLength = 3276800;

        public TestFolder()
        {
            // The GUID in N format keeps the folders of concurrent or earlier runs apart.
            Root = Path.Combine(Path.GetTempPath(), "XwaInstallerTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string Create(string relativePath, string content = "")
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public string CreateGame(string relativePath, long exeLength = XwaExeLength)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(path);
            using (var stream = File.Create(Path.Combine(path, "XwingAlliance.exe")))
            {
                // SetLength gives the exe its size without writing any content, because the host
                // tests check only the length.
                stream.SetLength(exeLength);
            }

            return path;
        }

        /// <summary>
        /// entries: name, content, name, content...
        /// </summary>
        public string CreateZip(string relativePath, params string[] entries)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Arguments must come in name/content pairs, so the loop steps by two.
                for (int i = 0; i < entries.Length; i += 2)
                {
                    // ASCII makes each entry's byte length equal its character count, which the
                    // size totals in the tests rely on.
                    using (var writer = new StreamWriter(archive.CreateEntry(entries[i]).Open(), Encoding.ASCII))
                    {
                        writer.Write(entries[i + 1]);
                    }
                }
            }

            return path;
        }

        public void Dispose()
        {
            // The recursive delete also removes the host copy and any game folders a test created.
            Directory.Delete(Root, true);
        }
    }
}
