/*
 * Starts the launcher from the command line in either import or server mode, with the current
 * folder taken as the game folder. Both modes first load or create the player profile, and a
 * profile error ends the run with exit code 1 after a dialog. Import shows the profile import
 * dialog, optionally pre-scanned on a folder. Server shows the dedicated server dialog, writes the
 * generated config files unless the user's own config is chosen, and starts the game server and
 * optionally the LAN service. Exit code 2 means bad usage and 1 a cancelled dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using lanmeRix.Core;
using lanmeRix.Ui;

namespace lanmeRix
{
    // The launcher's start: runs in the game folder, loads the player profile, then opens the
    // import or the dedicated server dialog.
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // "import" takes an optional folder, while "server" takes no further argument;
            // anything else is a usage error.
            bool import = args.Length >= 1 && args.Length <= 2 && args[0] == "import";
            bool server = args.Length == 1 && args[0] == "server";
            if (!import && !server)
            {
                Console.Error.WriteLine("usage: lanmeRix.exe import [folder]");
                Console.Error.WriteLine("       lanmeRix.exe server");
                return 2;
            }
            // Both settings must come before the first window is created, and the profile error
            // dialog below can be that first window.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string gameDirectory = Environment.CurrentDirectory;
            ProfileStore store = new ProfileStore(ProfileStore.DefaultRoot);
            PlayerProfile profile;
            try
            {
                ProfileOrigin origin;
                // The origin of the profile is not used by the launcher.
                profile = ProfileStartup.LoadOrCreate(store, new BgSetIni(Path.Combine(gameDirectory, "bgset.ini")), out origin);
            }
            catch (ProfileStoreException ex)
            {
                MessageDialog.Show(null, "Player profile", ex.Message, MessageKind.Error, "OK");
                return 1;
            }
            return import
                ? Import(store, profile, args.Length > 1 ? args[1] : null)
                : Server(gameDirectory);
        }

        static int Import(ProfileStore store, PlayerProfile profile, string folder)
        {
            using (ImportProfileDialog dialog = new ImportProfileDialog(store, profile))
            {
                // The scan runs before the dialog is shown, so it opens with the folder's results.
                if (folder != null)
                    dialog.ShowScan(folder);
                if (dialog.ShowDialog() != DialogResult.OK)
                    return 1;
                // ImportedProfile and ImportedFileCount are read only after an OK result.
                Console.WriteLine("Imported PlayerID " + dialog.ImportedProfile.PlayerId + " ("
                    + dialog.ImportedProfile.Nickname + ", " + dialog.ImportedFileCount + " files), now the current profile.");
                return 0;
            }
        }

        static int Server(string gameDirectory)
        {
            // Hostmode is offered when the LAN service program sits beside the launcher.
            string lanService = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bgiw5lms.exe");
            bool offerHostmode = File.Exists(lanService);
            DedicatedServerSettings settings = new DedicatedServerSettings();
            bool startHostmode;
            using (DedicatedServerDialog dialog = new DedicatedServerDialog(settings, gameDirectory, offerHostmode, offerHostmode))
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return 1;
                startHostmode = dialog.StartHostmode;
            }
            // With the user's own config, nothing is written, so main\server.cfg and admin stay
            // untouched. Otherwise earlier generated files are overwritten.
            if (!settings.OwnConfig)
                DedicatedServerConfig.WriteFiles(settings, gameDirectory);
            string lanAddress = LocalNetwork.FindLanIPv4();
            string arguments = (lanAddress != null ? "+set net_ip " + lanAddress + " " : "")
                + "+set net_port " + settings.Port
                + " +exec " + (settings.OwnConfig ? "server.cfg" : DedicatedServerConfig.ConfigFileName);
            Start(Path.Combine(gameDirectory, "iw5mp_server.exe"), arguments, gameDirectory);
            // The LAN service starts after the game server, in the launcher's own folder.
            if (startHostmode)
                Start(lanService, "", AppDomain.CurrentDomain.BaseDirectory);
            return 0;
        }

        /// <summary>
        /// The program is started directly, without the shell. The returned process is neither kept
        /// nor waited for, so the launcher exits right after.
        /// </summary>
        static void Start(string program, string arguments, string workingDirectory)
        {
            Console.WriteLine("Starting " + program + " " + arguments);
            Process.Start(new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = workingDirectory
            });
        }
    }
}
