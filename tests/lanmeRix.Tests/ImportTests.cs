/*
 * Tests ProfileImport against an old install made by MakeOldInstall. Scan reads the owner from
 * bgset.ini and groups profile folders and public files into one candidate per player ID. Import
 * copies one candidate into a ProfileStore, renaming private files to the current key. Import
 * refuses to overwrite an existing profile unless consent is given, and in that case it backs up
 * the old profile.
 */
using System;
using System.IO;
using System.Linq;
using lanmeRix.Core;
using Xunit;

namespace lanmeRix.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// The hex folder name. Imported private files end up named with this key, whichever folder
        /// they came from.
        /// </summary>
        private const string Key = "0110000177F1F54E";

        /// <summary>An old install: one player in a hex, a decimal and a plain folder, with public
        /// files, and a second player's public file.</summary>
        private static string MakeOldInstall(TestFolder folder)
        {
            folder.File("old/bgset.ini", "GameID=2012345678\r\nNickname=OldAlice");
            string stats = folder.File("old/bgData/Profiles/" + Key + "/stats_" + Key, "old stats");
            folder.File("old/bgData/Profiles/76561199972611406/classes_76561199972611406", "classes");
            string newer = folder.File("old/bgData/Profiles/2012345678/stats_2012345678", "new stats");
            folder.File("old/bgData/Profiles/2012345678/notes.txt", "not a player file");
            folder.File("old/bgData/Public/2012345678_1", "card");
            folder.File("old/bgData/Public/2012345679_1", "other card");
            // The stats copy in the decimal folder is dated a year after the one in the hex
            // folder. The test then expects "new stats", so the newer copy wins.
            File.SetLastWriteTimeUtc(stats, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            File.SetLastWriteTimeUtc(newer, new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            return Path.Combine(folder.Path, "old");
        }

        [Fact]
        public void ScanAndImportBringOnePlayersFilesUnderTheCurrentKey()
        {
            using (var folder = new TestFolder())
            {
                ImportScan scan = ProfileImport.Scan(MakeOldInstall(folder));
                var store = new ProfileStore(Path.Combine(folder.Path, "store"));

                Assert.Equal(2012345678, scan.OwnerPlayerId);
                Assert.Equal("OldAlice", scan.OwnerNickname);
                Assert.Equal(new[] { 2012345678, 2012345679 }, scan.Candidates.Select(c => c.PlayerId));
                ImportCandidate candidate = scan.Candidates[0];
                // The three private files are the two stats copies and the classes file. notes.txt
                // doesn't fit the name_key pattern and is not counted.
                Assert.Equal(3, candidate.PrivateFiles.Count);
                Assert.Single(candidate.PublicFiles);

                // "Alice" replaces the "OldAlice" read from bgset.ini, and false means an existing
                // profile must not be overwritten.
                ImportReport report = ProfileImport.Import(store, candidate, "Alice", "old", false);

                string profile = store.GetProfileDirectory(2012345678);
                // The two stats copies collapse into one stats_Key file, so only two files land in
                // data even though the candidate had three private files.
                Assert.Equal(new[] { "classes_" + Key, "stats_" + Key },
                    Directory.GetFiles(Path.Combine(profile, "data")).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal("new stats", File.ReadAllText(Path.Combine(profile, "data", "stats_" + Key)));
                Assert.True(File.Exists(Path.Combine(profile, "public", "2012345678_1")));
                Assert.Equal(3, report.Files.Count);
                Assert.Equal("Alice", store.LoadCurrent().Nickname);
            }
        }

        [Fact]
        public void ImportOverAnExistingProfileNeedsConsentAndKeepsABackup()
        {
            using (var folder = new TestFolder())
            {
                ImportCandidate candidate = ProfileImport.Scan(MakeOldInstall(folder)).Candidates[0];
                var store = new ProfileStore(Path.Combine(folder.Path, "store"));
                // Creating a profile with the same ID first makes the import run into an existing
                // profile.
                store.SwitchTo(2012345678, "Before");

                // Without consent the import throws. The second call, with consent, goes through
                // and leaves a backup whose profile.json still holds the old nickname "Before".
                Assert.Throws<ProfileImportException>(() => ProfileImport.Import(store, candidate, "Alice", "old", false));
                ImportReport report = ProfileImport.Import(store, candidate, "Alice", "old", true);

                Assert.Equal("Alice", store.Load(2012345678).Nickname);
                Assert.Contains("\"Before\"", File.ReadAllText(Path.Combine(report.ReplacedProfileBackup, "profile.json")));
            }
        }

        [Fact]
        public void ScanRefusesAFolderWithoutPlayerData()
        {
            using (var folder = new TestFolder())
            {
                // An empty folder has no bgset.ini and no bgData, so Scan throws rather than
                // returning an empty scan.
                Assert.Throws<ProfileImportException>(() => ProfileImport.Scan(folder.Path));
            }
        }
    }
}
