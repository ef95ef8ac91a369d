/*
 * Tests PlayerFiles.TryParseSyncPath for player 2012345678. It accepts only data/<name>_<key> and
 * public/<id>_<number> for that player, splitting each into folder and file name, and refuses
 * everything else.
 */
using bgiw5lms;
using Xunit;

namespace lanmeRix.Tests
{
    public class SyncPathTests
    {
        [Theory]
        [InlineData("data/stats_0110000177F1F54E", "data", "stats_0110000177F1F54E")]
        [InlineData("public/2012345678_12", "public", "2012345678_12")]
        public void AcceptsThePlayersOwnFiles(string syncPath, string expectedFolder, string expectedPath)
        {
            // Both outputs start as null. On refusal, path must still be null.
            string path = null, folder = null;

            Assert.True(PlayerFiles.TryParseSyncPath(syncPath, 2012345678, ref path, ref folder));
            Assert.Equal(expectedFolder, folder);
            Assert.Equal(expectedPath, path);
        }

        [Theory]
        [InlineData("data/stats_0110000177F1F54F")]
        [InlineData("data/_0110000177F1F54E")]
        [InlineData("data/stats_2012345678")]
        [InlineData("data/x/stats_0110000177F1F54E")]
        [InlineData("data/..\\stats_0110000177F1F54E")]
        [InlineData("public/2012345679_1")]
        [InlineData("public/2012345678_1.dat")]
        [InlineData("public/2012345678_")]
        [InlineData("backups/stats_0110000177F1F54E")]
        [InlineData("../data/stats_0110000177F1F54E")]
        [InlineData("data/")]
        [InlineData("stats_0110000177F1F54E")]
        public void RefusesEverythingElse(string syncPath)
        {
            string path = null, folder = null;

            Assert.False(PlayerFiles.TryParseSyncPath(syncPath, 2012345678, ref path, ref folder));
            Assert.Null(path);
        }
    }
}
