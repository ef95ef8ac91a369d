using System;
using System.Threading.Tasks;

namespace lanmeRix.Core
{
    /// <summary>
    /// Result of the CHECK_ID request to the game server.
    /// </summary>
    public sealed class PlayerCheckResult
    {
        public PlayerCheckResult(PlayerCheckStatus status, string ownerNickname = null, string ownerAddress = null)
        {
            Status = status;
            OwnerNickname = ownerNickname;
            OwnerAddress = ownerAddress;
        }

        public PlayerCheckStatus Status { get; }

        /// <summary>
        /// Nickname the server reports for the player ID when it is in use, otherwise null.
        /// </summary>
        public string OwnerNickname { get; }

        /// <summary>
        /// Address the server reports for the player ID when it is in use, otherwise null.
        /// </summary>
        public string OwnerAddress { get; }
    }

    /// <summary>
    /// Before the game starts: does the game server know the player ID already, and under
    /// which name?
    /// </summary>
    public static class PlayerCheck
    {
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);

        /// <param name="playerId">ID to check, e.g. PlayerProfile.PlayerId.</param>
        public static async Task<PlayerCheckResult> CheckAsync(string host, int port, int playerId, TimeSpan timeout)
        {
            // Returned when there is no connection, a connection error or a reply other than
            // AVAILABLE or IN_USE.
            var unknown = new PlayerCheckResult(PlayerCheckStatus.Unknown);

            using (var connection = await ServiceConnection.OpenAsync(host, port, timeout).ConfigureAwait(false))
            {
                // A failed open is reported as Unknown rather than as an exception.
                if (connection == null)
                {
                    return unknown;
                }

                // Exceptions that IsConnectionError does not accept propagate to the caller.
                try
                {
                    // The blocking Request runs on a worker thread. The ID is sent as its unsigned
                    // decimal form, so -1 goes out as 4294967295.
                    var fields = await Task.Run(() =>
                        connection.Request("CHECK_ID\t" + ((uint)playerId).ToString(), null, out _)).ConfigureAwait(false);

                    switch (fields[0])
                    {
                        case "AVAILABLE":
                            return new PlayerCheckResult(PlayerCheckStatus.Available);
                        case "IN_USE":
                            // Missing owner fields become empty strings, not null, so an InUse
                            // result always carries non-null owner values.
                            return new PlayerCheckResult(
                                PlayerCheckStatus.InUse,
                                fields.Length > 1 ? fields[1] : "",
                                fields.Length > 2 ? fields[2] : "");
                        default:
                            return unknown;
                    }
                }
                catch (Exception e) when (ServiceConnection.IsConnectionError(e))
                {
                    // a failed check never blocks the game start
                    return unknown;
                }
            }
        }
    }
}
