/*
 * Asks a JSON feed for the newest release and decides when to ask again. FetchAsync sends one GET
 * with a versioned User-Agent and no redirects. It bounds the wait by racing the response against
 * a delay, reads at most 64 KiB and hands the bytes to Parse. Parse accepts only schema 1 and a
 * version that ParseVersion understands. Each failure on that path becomes null rather than an
 * exception. IsNewer compares versions with missing parts treated as 0. IsDue and FormatTime keep
 * the once-per-Interval schedule through a round-trip timestamp string.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace lanmeRix.Core
{
    /// <summary>The newest release the feed advertises.</summary>
    public sealed class UpdateFeed
    {
        public UpdateFeed(Version latest)
        {
            Latest = latest;
        }

        public Version Latest { get; }
    }

    /// <summary>
    /// The launcher's once-a-day update question: one GET of a small JSON feed,
    /// identified, size-bounded, without redirects and without auto-download.
    /// </summary>
    public static class UpdateCheck
    {
        /// <summary>
        /// The default feed address for callers; FetchAsync uses whatever url it is given.
        /// </summary>
        public const string FeedUrl = "https://updates.example/updates/iw5.json";
        public const string ProjectPage = "https://updates.example/projects/iw5/";
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan Interval = TimeSpan.FromDays(1);
        /// <summary>
        /// 65536 bytes; a body of exactly this size is accepted, one byte more is not.
        /// </summary>
        private const int MaxFeedBytes = 64 * 1024;

        /// <summary>The feed, or null when the site can't be reached in time or
        /// its answer is not a valid feed.</summary>
        public static async Task<UpdateFeed> FetchAsync(string url, Version current, TimeSpan timeout)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                // For example "lanmeRix/1.3.0", or "lanmeRix/unknown" when current is
                // null.
                request.UserAgent = "lanmeRix/" + (current?.ToString() ?? "unknown");
                request.Accept = "application/json";
                request.Timeout = (int)timeout.TotalMilliseconds;
                request.ReadWriteTimeout = (int)timeout.TotalMilliseconds;
                request.AllowAutoRedirect = false;
                Task<WebResponse> pending = request.GetResponseAsync();
                // The WhenAny race puts its own bound on waiting for GetResponseAsync. On timeout,
                // Abort cancels the request and the continuation observes the pending task's later
                // exception.
                if (await Task.WhenAny(pending, Task.Delay(timeout)).ConfigureAwait(false) != pending)
                {
                    request.Abort();
                    _ = pending.ContinueWith(
                        p => p.Exception,
                        TaskContinuationOptions.OnlyOnFaulted);
                    return null;
                }
                using (var response = (HttpWebResponse)await pending.ConfigureAwait(false))
                {
                    // Any status but 200 counts as no feed, including a redirect, which is never
                    // followed.
                    if (response.StatusCode != HttpStatusCode.OK)
                        return null;
                    using (Stream stream = response.GetResponseStream())
                        return Parse(await ReadLimitedAsync(stream).ConfigureAwait(false));
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException
                || ex is InvalidOperationException || ex is NotSupportedException
                || ex is UriFormatException || ex is ObjectDisposedException)
            {
                return null;
            }
        }

        private static async Task<byte[]> ReadLimitedAsync(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                byte[] chunk = new byte[4096];
                int read;
                while ((read = await stream.ReadAsync(chunk, 0, chunk.Length).ConfigureAwait(false)) > 0)
                {
                    // Checked before writing, so the buffer never exceeds MaxFeedBytes; 16 full
                    // 4096-byte chunks reach 65536 and pass, one more byte returns null.
                    if (buffer.Length + read > MaxFeedBytes)
                        return null;
                    buffer.Write(chunk, 0, read);
                }
                return buffer.ToArray();
            }
        }

        [DataContract]
        private sealed class Feed
        {
            [DataMember(Name = "schema")] public int Schema { get; set; }
            [DataMember(Name = "latest")] public Release Latest { get; set; }
        }

        [DataContract]
        private sealed class Release
        {
            [DataMember(Name = "version")] public string Version { get; set; }
        }

        /// <summary>The feed's latest release; Latest null for a valid "no release
        /// yet" answer.</summary>
        internal static UpdateFeed Parse(byte[] json)
        {
            if (json == null || json.Length == 0)
                return null;
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(Feed));
                using (var stream = new MemoryStream(json))
                {
                    var feed = (Feed)serializer.ReadObject(stream);
                    // Schema must be exactly 1; any other value is rejected.
                    if (feed == null || feed.Schema != 1)
                        return null;
                    if (feed.Latest == null)
                        return new UpdateFeed(null);
                    // A latest entry with an unparsable version makes the whole feed invalid,
                    // unlike a missing entry.
                    Version version = ParseVersion(feed.Latest.Version);
                    return version == null ? null : new UpdateFeed(version);
                }
            }
            catch (Exception ex) when (ex is SerializationException || ex is InvalidCastException
                || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>1.3, 1.3.0 or v1.3.0 — a concrete version with at least two
        /// parts.</summary>
        public static Version ParseVersion(string text)
        {
            // After trimming, 2 to 4 dot-separated numbers of 1 to 6 digits with an optional
            // single leading lowercase v; "1", "1.2.3.4.5" and "V1.2" are rejected, and "v1.2"
            // gives 1.2.
            if (text == null || !Regex.IsMatch(text.Trim(), @"^v?\d{1,6}(\.\d{1,6}){1,3}$"))
                return null;
            Version version;
            return Version.TryParse(text.Trim().TrimStart('v'), out version) ? version : null;
        }

        /// <summary>Four-part comparison: a missing component counts as 0 and build or
        /// revision counts, so "1.0.99.65535" is still older than "1.1".</summary>
        public static bool IsNewer(Version latest, Version current)
        {
            // Null on either side means not newer.
            return latest != null && current != null && Normalize(latest).CompareTo(Normalize(current)) > 0;
        }

        private static Version Normalize(Version version)
        {
            return new Version(
                version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision));
        }

        /// <summary>True when the last recorded attempt is missing, unparsable,
        /// in the future or a day old.</summary>
        public static bool IsDue(string lastAttempt, DateTime nowUtc)
        {
            DateTime attempted;
            // Expects the round-trip format that FormatTime writes; anything else is treated as
            // never attempted.
            if (string.IsNullOrEmpty(lastAttempt) || !DateTime.TryParseExact(
                    lastAttempt, "o", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind, out attempted))
                return true;
            DateTime utc = attempted.ToUniversalTime();
            // A stamp later than nowUtc also makes the check due; otherwise 23 hours ago is not
            // due and 24 hours is.
            return utc > nowUtc || nowUtc - utc >= Interval;
        }

        public static string FormatTime(DateTime utc)
        {
            // Converts to UTC and writes the round-trip "o" format that IsDue parses back.
            return utc.ToUniversalTime().ToString("o", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
