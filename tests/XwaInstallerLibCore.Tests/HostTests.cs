/*
 * Runs the built host executable end to end through mono, one command per process, and checks its
 * exit code, standard output and standard error. Each instance copies the host and its libraries
 * into Root/host and writes a package folder holding Package.json and Ships.zip. Run always starts
 * the process in that package folder. The tests expect exit code 1 from a successful query or
 * check, 0 from a finished install or extract, and -1 from a rejected folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace XwaInstallerLibCore.Tests
{
    /// <summary>
    /// Runs the example host under Mono the way the installer program runs it: its copy in one
    /// folder, started in the package folder that holds Package.json and the zips.
    /// </summary>
    public class HostTests : TestFolder
    {
        private const string PackageJson = @"{
  ""Name"": ""Test Mod"",
  ""NameShort"": ""TestMod"",
  ""Requirements"": [
    { ""Name"": ""Hook"", ""Description"": ""hook loader"", ""Method"": ""FileExists"", ""Path"": ""dinput.dll"" },
    { ""Name"": ""Core"", ""Description"": ""core 99"", ""Method"": ""FileVersion"", ""Path"": ""core.dll"", ""Value"": ""99.0.0.0"" }
  ],
  ""Groups"": [
    { ""Name"": ""Ships"", ""Items"": [ { ""Key"": ""Ships"", ""Name"": ""New ships"" }, { ""Name"": ""No key"" } ] },
    { ""VisibilityKey"": ""hide"", ""Items"": [ { ""Key"": ""Common"", ""Name"": ""Common files"", ""IsFixed"": true } ] }
  ]
}";

        /// <summary>
        /// Path of the copied host executable that Run passes to mono.
        /// </summary>
        private readonly string _hostPath;
        /// <summary>
        /// Folder holding Package.json and the zips, used as the working directory for every run.
        /// </summary>
        private readonly string _packageDirectory;

        public HostTests()
        {
            string hostDirectory = Path.Combine(Root, "host");
            Directory.CreateDirectory(hostDirectory);
            // Only these files are copied from the test output folder, so the host must run with
            // them alone beside it.
            foreach (string name in new[] { "XwaInstallerHost.exe", "XwaInstallerLib.dll", "XwaInstallerLibCore.dll", "XwaInstallerLibCore.dll.config", "Newtonsoft.Json.dll", "libwinapi.so" })
            {
                File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(hostDirectory, name));
            }

            _hostPath = Path.Combine(hostDirectory, "XwaInstallerHost.exe");
            _packageDirectory = Path.GetDirectoryName(Create("package/Package.json", PackageJson));
            // The only zip, keyed Ships, holds one file that installs to Resdata/ship.opt in the
            // game folder.
            CreateZip("package/Ships.zip", "Resdata/ship.opt", "ship");
        }

        private (int ExitCode, string Output, string Error) Run(params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths containing spaces stay
            // single arguments.
            var startInfo = new ProcessStartInfo("mono", "\"" + _hostPath + "\" " + string.Join(" ", args.Select(t => "\"" + t + "\"")))
            {
                WorkingDirectory = _packageDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Standard error is read in the background while standard output is read to the
                // end. This way neither pipe can fill up and block the child process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A return code of -1 is seen as 255 outside the process.
                return (process.ExitCode == 255 ? -1 : process.ExitCode, output.Trim(), error.Result.Trim());
            }
        }

        /// <summary>
        /// A game folder in which both requirements hold: core.dll is a copy of this assembly
        /// with its version raised.
        /// </summary>
        private string CreateValidGame()
        {
            string game = CreateGame("game");
            Create("game/dinput.dll");
            File.WriteAllText(Path.Combine(_packageDirectory, "Package.json"), PackageJson.Replace("99.0.0.0", "0.0.0.1"));
            File.Copy(typeof(MainCore).Assembly.Location, Path.Combine(game, "core.dll"));
            return game;
        }

        [Fact]
        public void GetPackage_PrintsThePackageFile()
        {
            // The command name is given in mixed case. Carriage returns are removed so the
            // comparison does not depend on line endings.
            var result = Run("GetPackage");

            Assert.Equal(1, result.ExitCode);
            Assert.Equal(PackageJson.Trim(), result.Output.Replace("\r", string.Empty));
        }

        [Fact]
        public void ListPackages_PrintsTheKeysInPackageOrder()
        {
            // Only items with a Key are listed, in file order, so the item without a key is left
            // out.
            var result = Run("listpackages");

            Assert.Equal(1, result.ExitCode);
            Assert.Equal(new[] { "Ships", "Common" }, result.Output.Split('\n').Select(t => t.Trim()));
        }

        [Fact]
        public void CheckTargetFolder_AcceptsAGameFolderMeetingTheRequirements()
        {
            // A passing check writes 1 to output and nothing to error.
            var result = Run("checktargetfolder", CreateValidGame());

            Assert.Equal(1, result.ExitCode);
            Assert.Equal("1", result.Output);
            Assert.Equal(string.Empty, result.Error);
        }

        [Fact]
        public void CheckTargetFolder_RejectsAFolderWithoutTheGameOrWithAnotherExe()
        {
            // An empty folder has no XwingAlliance.exe, and the second folder's exe is one byte
            // short. Both must get the same rejection, so the host checks the exe's length as well
            // as whether it exists.
            foreach (string folder in new[] { Path.GetDirectoryName(Create("empty/file.txt")), CreateGame("old", XwaExeLength - 1) })
            {
                var result = Run("checktargetfolder", folder);

                Assert.Equal(-1, result.ExitCode);
                Assert.Equal("Invalid X-Wing: Alliance Destination Folder", result.Error);
            }
        }

        [Fact]
        public void CheckTargetFolder_ReportsEveryFailedRequirement()
        {
            string game = CreateGame("game");
            File.Copy(typeof(MainCore).Assembly.Location, Path.Combine(game, "core.dll"));

            var result = Run("checktargetfolder", game);

            Assert.Equal(-1, result.ExitCode);
            // Each failed requirement must appear on its own error line, in package order, so the
            // check does not stop at the first failure.
            Assert.Equal(
                new[] { "Requirement Hook - hook loader FAILED", "Requirement Core - core 99 FAILED" },
                result.Error.Split('\n').Select(t => t.Trim()));
        }

        [Fact]
        public void InstallPackages_ChecksTheTargetFolderBeforeInstalling()
        {
            // A 1-byte exe makes the folder invalid before any key is looked at.
            string game = CreateGame("game", 1);

            var result = Run("installpackages", game, "Ships");

            Assert.Equal(-1, result.ExitCode);
            Assert.Equal("Invalid X-Wing: Alliance Destination Folder", result.Error);
            // The exe is the only entry left, so nothing was installed, logged or backed up after
            // the failed check.
            Assert.Single(Directory.GetFileSystemEntries(game));
        }

        [Fact]
        public void InstallPackages_WithoutKeys_ChecksAndStops()
        {
            string game = CreateValidGame();

            var result = Run("installpackages", game);

            Assert.Equal(1, result.ExitCode);
            Assert.Equal("1", result.Output);
            // The three entries are the exe, dinput.dll and core.dll, so a run without keys writes
            // no log and no backup.
            Assert.Equal(3, Directory.GetFileSystemEntries(game).Length);
        }

        [Fact]
        public void InstallPackages_InstallsTheNamedZips_KeepingTheFirstOriginalInTheBackup()
        {
            string game = CreateValidGame();
            // This existing ship.opt is the original that the first install must back up.
            Create("game/Resdata/ship.opt", "original");

            // The lower-case key must still match Ships, and the unknown key must be skipped
            // without failing the install.
            var first = Run("installpackages", game, "ships", "Unknown");
            // The file is changed before the second install to check that the backup still keeps
            // the first original, not this changed copy.
            File.WriteAllText(Path.Combine(game, "Resdata", "ship.opt"), "changed");
            var second = Run("installpackages", game, "ships");

            Assert.Equal(0, first.ExitCode);
            Assert.Equal(0, second.ExitCode);
            Assert.Equal("ship", File.ReadAllText(Path.Combine(game, "Resdata", "ship.opt")));
            // Both runs together must leave exactly one backup folder whose name starts with the
            // package's NameShort.
            string backup = Assert.Single(Directory.GetDirectories(Path.Combine(game, "Backup"), "TestMod-*"));
            Assert.Equal("original", File.ReadAllText(Path.Combine(backup, "Resdata", "ship.opt")));
            string log = File.ReadAllText(Path.Combine(game, "install.log"));
            // The log names each installed item as its group name and item name.
            Assert.Contains("Ships - New ships", log);
            Assert.DoesNotContain("Unknown", log);
        }

        [Fact]
        public void Extract_CopiesThePackageFolderBesideTheHost_WithoutOverwriting()
        {
            // The tests expect extract to write into a folder beside the host exe that is named
            // after it.
            string extractDirectory = Path.Combine(Root, "host", "XwaInstallerHost");

            var first = Run("extract");
            // Package.json is changed between the two runs to show that the second extract does
            // not overwrite the files copied by the first.
            File.WriteAllText(Path.Combine(_packageDirectory, "Package.json"), "{}");
            var second = Run("extract");

            Assert.Equal(0, first.ExitCode);
            Assert.Equal(0, second.ExitCode);
            Assert.Contains("Extract Ships.zip", first.Output);
            Assert.Equal(new[] { "Package.json", "Ships.zip" }, Directory.GetFiles(extractDirectory).Select(Path.GetFileName).OrderBy(t => t));
            Assert.Equal(PackageJson, File.ReadAllText(Path.Combine(extractDirectory, "Package.json")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_packageDirectory, "Ships.zip")), File.ReadAllBytes(Path.Combine(extractDirectory, "Ships.zip")));
        }
    }
}
