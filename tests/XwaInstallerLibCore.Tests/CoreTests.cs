/*
 * Calls the library's building blocks directly, without starting the host: requirement checks,
 * package JSON reading, the settings file kept in a game folder, Steam path detection, zip size
 * totals and zip entry lookup. Each test builds its own files under the Root folder inherited from
 * TestFolder. xUnit makes a new instance for each test and disposes it afterwards, which deletes
 * that folder. The zip size test changes the process's current directory, so it puts it back in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace XwaInstallerLibCore.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, called in this process.
    /// </summary>
    public class CoreTests : TestFolder
    {
        [Fact]
        public void Requirement_ChecksTheFileAndItsVersion()
        {
            // The game folder gets an XwingAlliance.exe of the default length; the requirements
            // below give Path relative to this folder.
            string game = CreateGame("game");
            Create("game/dinput.dll");
            // A copy of this library's assembly gives core.dll a version that the test can read
            // back from the assembly name, so no version number is hard-coded.
            File.Copy(typeof(MainCore).Assembly.Location, Path.Combine(game, "core.dll"));
            var version = typeof(MainCore).Assembly.GetName().Version;

            Assert.True(new SetupRequirement { Method = SetupRequirementMethod.FileExists, Path = "dinput.dll" }.IsValid(game));
            Assert.False(new SetupRequirement { Method = SetupRequirementMethod.FileExists, Path = "ddraw.dll" }.IsValid(game));
            Assert.True(new SetupRequirement { Method = SetupRequirementMethod.FileVersion, Path = "core.dll", Value = version.ToString() }.IsValid(game));
            // Raising only the revision by one must already make the check fail.
            Assert.False(new SetupRequirement { Method = SetupRequirementMethod.FileVersion, Path = "core.dll", Value = new Version(version.Major, version.Minor, version.Build, version.Revision + 1).ToString() }.IsValid(game));
            // A missing file must fail the version check rather than throw.
            Assert.False(new SetupRequirement { Method = SetupRequirementMethod.FileVersion, Path = "missing.dll", Value = "0.0" }.IsValid(game));
        }

        [Fact]
        public void ReadJsonFile_FillsDefaults_AndRefusesAnUnknownRequirementMethod()
        {
            // A package that holds only a name must still come back with empty lists and the
            // default GUI text.
            var package = Helpers.ReadJsonFile<SetupPackage>(Create("small.json", "{ \"Name\": \"Small\" }"));
            // The test expects reading to fail because FileSize is not accepted as a requirement
            // method.
            string bad = Create("bad.json", "{ \"Requirements\": [ { \"Method\": \"FileSize\", \"Path\": \"a\" } ] }");

            Assert.Empty(package.Groups);
            Assert.Empty(package.Requirements);
            Assert.Equal("Install", package.GuiText.InstallText);
            // ThrowsAny accepts any exception type, so the test does not depend on which exception
            // class the reader raises.
            Assert.ThrowsAny<Exception>(() => Helpers.ReadJsonFile<SetupPackage>(bad));
        }

        [Fact]
        public void Settings_WriteReplacesItsOwnLine_AndReferencesAreChecked()
        {
            string game = CreateGame("xwa");
            string xwing = Path.GetDirectoryName(Create("xwing/XWING95.EXE"));
            string tie = Path.GetDirectoryName(Create("tie/readme.txt"));

            // X-Wing is written twice, first with the wrong folder, and TIE Fighter in between.
            // The reads below show that the last X-Wing write wins and the TIE Fighter line is
            // kept.
            XwaSettings.WriteXWingSettings(game, tie);
            XwaSettings.WriteTieFighterSettings(game, tie);
            XwaSettings.WriteXWingSettings(game, xwing);

            Assert.Equal(xwing, XwaSettings.ReadXWingDirectorySetting(game));
            Assert.Equal(tie, XwaSettings.ReadTieFighterDirectorySetting(game));
            // Nothing was written for X-Wing vs TIE Fighter, so reading it must give null.
            Assert.Null(XwaSettings.ReadXWingVsTieFighterDirectorySetting(game));
            // The X-Wing folder holds XWING95.EXE and passes. The TIE folder holds only
            // readme.txt, so that reference fails even though its setting is present.
            Assert.True(XwaSettings.DoesXWADirectoryReferenceValidXWingDirectory(game));
            Assert.False(XwaSettings.DoesXWADirectoryReferenceValidTieFighterDirectory(game));
            Assert.False(XwaSettings.DoesXWADirectoryReferenceValidXWingVsTieFighterDirectory(game));
        }

        [Fact]
        public void IsSteamDirectory_LooksForASteamappsSegment()
        {
            Assert.True(XwaSettings.IsSteamDirectory(@"C:\Games\Steam\SteamApps\common\Star Wars X-Wing Alliance"));
            Assert.True(XwaSettings.IsSteamDirectory("/home/pilot/.steam/steamapps/common/xwa"));
            // steamapps-backup only starts with steamapps, so it must not count. The two true
            // cases show that the match ignores case and accepts either separator.
            Assert.False(XwaSettings.IsSteamDirectory(@"C:\Games\steamapps-backup\xwa"));
        }

        [Fact]
        public void GetInstallerExtractedLength_SumsTheEntriesOfTheZipsFound()
        {
            // A holds entries of 3 and 5 bytes and B one of 7. B is not listed below, so the
            // expected total is 3 + 5 = 8.
            CreateZip("A.zip", "one.txt", "123", "dir/two.txt", "12345");
            CreateZip("B.zip", "three.txt", "1234567");
            string currentDirectory = Directory.GetCurrentDirectory();
            // The zips are found by key from the current directory, so the test moves into Root.
            // The finally block restores the old directory even when the assertion fails.
            Directory.SetCurrentDirectory(Root);
            try
            {
                // Each tuple pairs a zip key with a display name. The missing zip and the empty
                // key must add nothing to the total and must not throw.
                var items = new List<Tuple<string, string>>
                {
                    Tuple.Create("A", "Group - A"),
                    Tuple.Create("Missing", "Group - Missing"),
                    Tuple.Create(string.Empty, "No key")
                };

                Assert.Equal(8, XwaSettings.GetInstallerExtractedLength(items));
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDirectory);
            }
        }

        [Fact]
        public void GetEntryByName_FindsAnEntryInAnyCaseWithEitherSeparator()
        {
            using (var archive = ZipFile.OpenRead(CreateZip("package.zip", "Resdata/Ship.opt", "ship", "License.rtf", "rtf")))
            {
                // A backslash path in another case must find the entry stored with a forward slash
                // and mixed case.
                Assert.Equal("Resdata/Ship.opt", archive.GetEntryByName(@"RESDATA\ship.OPT").FullName);
                Assert.Equal("rtf", new StreamReader(archive.OpenEntryByName("license.rtf")).ReadToEnd());
                // A name that matches no entry gives null, not an exception.
                Assert.Null(archive.GetEntryByName("Readme.rtf"));
            }
        }
    }
}
