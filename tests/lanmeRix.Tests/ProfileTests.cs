/*
 * Tests the order ProfileStartup.LoadOrCreate follows: an existing current profile first, then
 * migration from bgset.ini, then a generated ID. Also tests that ProfileStore refuses a broken
 * current-profile pointer or profile.json instead of returning null.
 */
using System.IO;
using lanmeRix.Core;
using Xunit;

namespace lanmeRix.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void StartupKeepsTheCurrentProfile()
        {
            using (var folder = new TestFolder())
            {
                var store = new ProfileStore(Path.Combine(folder.Path, "store"));
                // A current profile already exists, so the ini's other ID is ignored and no
                // profile is created for it.
                store.SwitchTo(2012345678, "Bob");
                var ini = new BgSetIni(folder.File("bgset.ini", "GameID=2099999998\r\nNickname=Other"));

                PlayerProfile profile = ProfileStartup.LoadOrCreate(store, ini, out ProfileOrigin origin);

                Assert.Equal(ProfileOrigin.Existing, origin);
                Assert.Equal("Bob", profile.Nickname);
                Assert.Null(store.Load(2099999998));
            }
        }

        [Fact]
        public void StartupMigratesTheIniWithItsRawGameId()
        {
            using (var folder = new TestFolder())
            {
                var store = new ProfileStore(Path.Combine(folder.Path, "store"));
                // A section header, a lowercase key, an uppercase NICKNAME and spaces around the
                // value still parse. LegacyGameId keeps the raw text, spaces included.
                var ini = new BgSetIni(folder.File("bgset.ini", "[Player]\r\ngameid= 2012345678 \r\nNICKNAME=Alice"));

                PlayerProfile profile = ProfileStartup.LoadOrCreate(store, ini, out ProfileOrigin origin);

                Assert.Equal(ProfileOrigin.MigratedFromBgSetIni, origin);
                Assert.Equal(2012345678, profile.PlayerId);
                Assert.Equal(" 2012345678 ", profile.LegacyGameId);
                Assert.Equal("Alice", store.LoadCurrent().Nickname);
                Assert.Equal(PlayerProfile.SourceBgSetIni, store.LoadCurrent().Source);
            }
        }

        [Theory]
        [InlineData("GameID=abc\nNickname=Alice", "abc")]
        [InlineData(null, null)]
        public void StartupGeneratesAnIdWhenTheIniHasNoUsableOneOrIsMissing(string iniText, string legacyGameId)
        {
            using (var folder = new TestFolder())
            {
                var store = new ProfileStore(Path.Combine(folder.Path, "store"));
                string ini = iniText == null ? Path.Combine(folder.Path, "bgset.ini") : folder.File("bgset.ini", iniText);

                PlayerProfile profile = ProfileStartup.LoadOrCreate(store, new BgSetIni(ini), out ProfileOrigin origin);

                Assert.Equal(ProfileOrigin.Generated, origin);
                // InRange is inclusive, hence one below the exclusive maximum.
                Assert.InRange(profile.PlayerId, PlayerId.NewIdMin, PlayerId.NewIdMaxExclusive - 1);
                Assert.Equal(legacyGameId, profile.LegacyGameId);
                Assert.Equal(profile.PlayerId, store.LoadCurrent().PlayerId);
            }
        }

        [Fact]
        public void LoadCurrentRefusesADamagedPointer()
        {
            using (var folder = new TestFolder())
            {
                var store = new ProfileStore(folder.Path);
                // current-profile holds the player ID as text. "12ab" is not a number, so
                // LoadCurrent throws instead of treating it as no profile.
                folder.File("current-profile", "12ab");

                Assert.Throws<ProfileStoreException>(() => store.LoadCurrent());
            }
        }

        [Theory]
        [InlineData("{\"schemaVersion\":2,\"playerId\":2012345678,\"nickname\":\"Bob\"}")]
        [InlineData("{\"playerId\":2012345678,\"nickname\":\"Bob\"}")]
        [InlineData("{\"schemaVersion\":1,\"playerId\":2012345679,\"nickname\":\"Bob\"}")]
        [InlineData("{\"schemaVersion\":1,\"playerId\":")]
        public void LoadRefusesNewerMissingSchemaForeignIdOrBrokenJson(string json)
        {
            using (var folder = new TestFolder())
            {
                var store = new ProfileStore(folder.Path);
                folder.File(Path.Combine("profiles", "2012345678", "profile.json"), json);
                folder.File("current-profile", "2012345678");

                Assert.Throws<ProfileStoreException>(() => store.Load(2012345678));
                Assert.Throws<ProfileStoreException>(() => store.LoadCurrent());
            }
        }
    }
}
