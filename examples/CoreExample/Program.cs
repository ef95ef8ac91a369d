/*
 * Reads host, port and optional feed URL and player switch from the command line, then runs each
 * public step of the library in a fixed order. It loads or creates the profile, may switch it, and
 * prints the LAN adapters. Then it asks the LAN service about the PlayerID, syncs the profile and
 * checks the update feed. The profile must be settled first, because both service calls use its
 * PlayerId. Async calls are blocked on with GetAwaiter().GetResult(). Exit code 2 means bad usage,
 * 1 a profile error and 0 that the run finished.
 */
using System;
using System.Globalization;
using System.IO;
using lanmeRix.Core;

namespace CoreExample
{
    /// <summary>
    /// A short example of lanmeRix.Core for its callers, with the library's public calls only:
    /// CoreExample.exe &lt;host&gt; &lt;port&gt; [feed-url] [player-id nickname]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            // Two to five arguments are accepted, and NumberStyles.None allows digits only, so
            // "+27015" or " 27015" fail the parse.
            if (args.Length < 2 || args.Length > 5 || !int.TryParse(args[1], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: CoreExample.exe <host> <port> [feed-url] [player-id nickname]");
                return 2;
            }
            string host = args[0];
            // The argument count decides the layout: 3 is host port url, 4 is host port id nick,
            // and 5 is host port url id nick. So args[2] is a feed URL only at 3 or 5 arguments.
            string feedUrl = args.Length == 3 || args.Length == 5 ? args[2] : UpdateCheck.FeedUrl;

            // The player profile, as the launcher loads it at its start.
            var store = new ProfileStore(ProfileStore.DefaultRoot);
            PlayerProfile profile;
            try
            {
                profile = ProfileStartup.LoadOrCreate(store,
                    new BgSetIni(Path.Combine(Environment.CurrentDirectory, "bgset.ini")), out ProfileOrigin origin);
                Console.WriteLine("Profile: PlayerID " + profile.PlayerId + ", nickname \"" + profile.Nickname + "\", " + origin);
                if (args.Length >= 4)
                {
                    // The PlayerID and nickname are always the last two arguments, whether or not
                    // a feed URL comes before them.
                    string nickname = args[args.Length - 1];
                    // Validate gives null when the nickname is fine. It runs first, but a bad
                    // PlayerID is reported ahead of a bad nickname.
                    string error = Nickname.Validate(nickname);
                    if (!PlayerId.TryParse(args[args.Length - 2], out int playerId))
                        Console.WriteLine("Not switched: " + args[args.Length - 2] + " is not a PlayerID.");
                    else if (error != null)
                        Console.WriteLine("Not switched: " + error);
                    else
                    {
                        // The profile SwitchTo returns replaces the loaded one, so the player
                        // check and sync below use the new PlayerID.
                        profile = store.SwitchTo(playerId, nickname);
                        Console.WriteLine("Switched to PlayerID " + profile.PlayerId + ", nickname \"" + profile.Nickname + "\"");
                    }
                }
            }
            catch (ProfileStoreException e)
            {
                // The catch covers both loading and switching, and the run then ends before any
                // network step.
                Console.WriteLine("Profile error: " + e.Message);
                return 1;
            }

            // The LAN addresses, the recommended one marked.
            var adapters = LocalNetwork.ListAdapters();
            // The returned candidate is compared by reference below to mark the recommended
            // adapter with "*". It is null when no adapter qualifies.
            AddressCandidate chosen = LocalNetwork.Choose(adapters, null);
            Console.WriteLine("LAN addresses:" + (adapters.Count == 0 ? " none" : ""));
            foreach (AddressCandidate adapter in adapters)
            {
                Console.WriteLine((adapter == chosen ? "  * " : "    ") + adapter.Address + "  " + adapter.Name
                    + (adapter.HasGateway ? ", gateway" : "") + (adapter.IsVirtual ? ", virtual" : ""));
            }
            // The directed broadcast is printed only when an address was chosen.
            if (chosen != null)
                Console.WriteLine("Broadcast of " + chosen.Address + ": " + LocalNetwork.DirectedBroadcast(chosen.Address, chosen.Mask));

            // The LAN service: is the PlayerID known there, then the profile sync.
            PlayerCheckResult check = PlayerCheck.CheckAsync(host, port, profile.PlayerId, PlayerCheck.DefaultTimeout)
                .GetAwaiter().GetResult();
            // The owner's nickname and address are printed only for InUse.
            Console.WriteLine("Player check: " + check.Status
                + (check.Status == PlayerCheckStatus.InUse ? " by " + check.OwnerNickname + " at " + check.OwnerAddress : ""));
            SyncReport sync = ProfileSync.PushAndPullAsync(host, port, store, profile.PlayerId, ProfileSync.DefaultTimeout)
                .GetAwaiter().GetResult();
            // The counts and any error are printed only when the host offers the sync.
            Console.WriteLine("Profile sync: " + (sync.Available ? "sent " + sync.Sent + ", received " + sync.Received
                + (sync.Error != null ? ", error: " + sync.Error : "") : "not available on this host"));

            // The update check with the example's own version.
            Version version = typeof(Program).Assembly.GetName().Version;
            // A null feed means no valid answer came from feedUrl, and no version comparison is
            // made then.
            UpdateFeed feed = UpdateCheck.FetchAsync(feedUrl, version, UpdateCheck.DefaultTimeout).GetAwaiter().GetResult();
            // Latest may be null; it prints as "none" and is still passed to IsNewer.
            Console.WriteLine(feed == null ? "Update check: no valid feed answered at " + feedUrl
                : "Update check: latest " + (feed.Latest?.ToString() ?? "none") + ", newer than " + version + ": "
                  + UpdateCheck.IsNewer(feed.Latest, version));
            return 0;
        }
    }
}
