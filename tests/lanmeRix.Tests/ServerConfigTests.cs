/*
 * Tests DedicatedServerConfig.WriteFiles, which writes main/jaldevio_server.cfg, the rotation list
 * admin/jaldevio.dspl and one recipe admin/jaldevio_<mode>.dsr into a game folder. It also tests
 * OwnConfigCheck, which inspects a user's own main/server.cfg and the rotation file it names.
 */
using System.Collections.Generic;
using System.IO;
using lanmeRix.Core;
using Xunit;

namespace lanmeRix.Tests
{
    public class ServerConfigTests
    {
        [Fact]
        public void DefaultSettingsRotateAllInstalledMapsInTeamDeathmatch()
        {
            using (var folder = new TestFolder())
            {
                // With Maps left unset, the rotation lists the installed .ff maps found under the
                // zone subfolders, in the order asserted below.
                folder.File("zone/english/mp_dome.ff", "");
                folder.File("zone/dlc/mp_park.ff", "");
                var settings = new DedicatedServerSettings { Hostname = "LAN party" };

                DedicatedServerConfig.WriteFiles(settings, folder.Path);

                string config = File.ReadAllText(Path.Combine(folder.Path, "main", "jaldevio_server.cfg"));
                // The file on disk equals ConfigFile(settings), so WriteFiles writes that string
                // as it is.
                Assert.Equal(config, DedicatedServerConfig.ConfigFile(settings));
                Assert.Contains("set sv_hostname \"LAN party\"", config);
                // Unset settings give 12 players and the war mode.
                Assert.Contains("set sv_maxclients \"12\"", config);
                Assert.Contains("set sv_mapRotation \"jaldevio\"", config);
                Assert.Contains("set sv_randomMapRotation \"0\"", config);
                // Each rotation line is map, recipe name and 1, ending in CRLF. The recipe name is
                // "jaldevio_" plus the mode.
                Assert.Equal("mp_dome,jaldevio_war,1\r\nmp_park,jaldevio_war,1\r\n",
                    File.ReadAllText(Path.Combine(folder.Path, "admin", "jaldevio.dspl")));
                Assert.Contains("gametype \"war\"", File.ReadAllText(Path.Combine(folder.Path, "admin", "jaldevio_war.dsr")));
            }
        }

        [Fact]
        public void ChosenMapsModeAndPlayersGoIntoTheFiles()
        {
            using (var folder = new TestFolder())
            {
                // mp_dome is installed but not chosen, and it stays out. The chosen maps keep
                // their given order, even mp_seatown, which has no .ff file here.
                folder.File("zone/english/mp_dome.ff", "");
                var settings = new DedicatedServerSettings
                {
                    Mode = "dom", MaxPlayers = 18, Password = "secret", Shuffle = true,
                    Maps = new List<string> { "mp_seatown", "mp_paris" }
                };

                DedicatedServerConfig.WriteFiles(settings, folder.Path);

                Assert.Equal("jaldevio_dom", DedicatedServerConfig.RecipeName("dom"));
                string config = DedicatedServerConfig.ConfigFile(settings);
                Assert.Contains("set g_password \"secret\"", config);
                Assert.Contains("set sv_maxclients \"18\"", config);
                // Shuffle true becomes sv_randomMapRotation "1"; the default test shows "0".
                Assert.Contains("set sv_randomMapRotation \"1\"", config);
                Assert.Equal("mp_seatown,jaldevio_dom,1\r\nmp_paris,jaldevio_dom,1\r\n",
                    File.ReadAllText(Path.Combine(folder.Path, "admin", "jaldevio.dspl")));
                string recipe = File.ReadAllText(Path.Combine(folder.Path, "admin", "jaldevio_dom.dsr"));
                Assert.Contains("gametype \"dom\"", recipe);
                Assert.Contains("18", recipe);
            }
        }

        [Fact]
        public void OwnConfigCheckFindsAMissingFileAndAMissingRotation()
        {
            using (var folder = new TestFolder())
            {
                // Three runs against a growing folder. The first has no server.cfg. The second has
                // a cfg that names rotation "mine" but has no admin/mine.dspl. The third adds that
                // file and leaves no problems.
                OwnConfigCheck missing = OwnConfigCheck.Run(folder.Path);
                folder.File("main/server.cfg", "set sv_hostname \"x\"\r\nset sv_mapRotation \"mine\"\r\n");
                OwnConfigCheck noRotation = OwnConfigCheck.Run(folder.Path);
                folder.File("admin/mine.dspl", "mp_dome,mine_war,1");
                OwnConfigCheck fine = OwnConfigCheck.Run(folder.Path);

                Assert.False(missing.Exists);
                Assert.Single(missing.Problems);
                Assert.True(noRotation.Exists);
                Assert.Contains("mine", Assert.Single(noRotation.Problems));
                Assert.True(fine.Exists);
                Assert.Empty(fine.Problems);
            }
        }
    }
}
