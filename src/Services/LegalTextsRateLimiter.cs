using System.Collections.Concurrent;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

/// <summary>
/// Process-wide, IP-keyed rate limiter for the push endpoint: a fixed window that caps the
/// number of XML requests per client, and a separate lockout that blocks an address once it has
/// produced too many authentication failures. Both structures are bounded and self-cleaning.
/// </summary>
public class LegalTextsRateLimiter
{
    /// <summary>Number of keys per structure from which on stale entries are swept.</summary>
    private const int TrackedKeysLimit = 10000;

    /// <summary>Tracking data for one IP and one time window.</summary>
    private sealed class Window
    {
        /// <summary>When the current window was opened.</summary>
        public DateTime WindowStart;

        /// <summary>Number of attempts recorded within the current window.</summary>
        public int Count;
    }

    /// <summary>Active request windows, keyed by IP address.</summary>
    private readonly ConcurrentDictionary<string, Window> _requestWindows = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Authentication-failure windows, keyed by IP address.</summary>
    private readonly ConcurrentDictionary<string, Window> _failureWindows = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Records one request for the IP and reports whether it is still within the per-minute limit.
    /// </summary>
    /// <param name="ipAddress">Remote IP address (<c>unknown</c> if it cannot be determined).</param>
    /// <returns><c>true</c> while the IP has at most 60 requests in the current one-minute window.</returns>
    public bool Allow(string ipAddress)
    {
        var window = TimeSpan.FromMinutes(1);

        Cleanup(_requestWindows, window);

        // Count the request against the one-minute window of the IP
        return AddAttempt(_requestWindows, NormalizeIp(ipAddress), window) <= ITRechtKanzleiLegalTextsDefaults.RequestsPerMinutePerIp;
    }

    /// <summary>Tells whether the IP has been temporarily locked out after repeated authentication failures.</summary>
    /// <param name="ipAddress">Remote IP address.</param>
    /// <returns><c>true</c> once the IP reached the 10-failures-per-10-minutes threshold.</returns>
    public bool IsAuthenticationBlocked(string ipAddress)
    {
        return GetCount(_failureWindows, NormalizeIp(ipAddress), TimeSpan.FromMinutes(10)) >= ITRechtKanzleiLegalTextsDefaults.FailedAuthPerTenMinutesPerIp;
    }

    /// <summary>Records one failed TOKEN authentication against the authentication lockout of the IP.</summary>
    /// <param name="ipAddress">Remote IP address.</param>
    public void RegisterFailedAuthentication(string ipAddress)
    {
        var window = TimeSpan.FromMinutes(10);

        Cleanup(_failureWindows, window);

        AddAttempt(_failureWindows, NormalizeIp(ipAddress), window);
    }

    /// <summary>Normalizes the remote IP address, mapping a missing value to <c>unknown</c>.</summary>
    /// <param name="ipAddress">Remote IP address as provided by the connection context.</param>
    /// <returns>The trimmed IP address, or <c>unknown</c> if it is empty.</returns>
    private static string NormalizeIp(string ipAddress)
    {
        return !string.IsNullOrWhiteSpace(ipAddress) ? ipAddress.Trim() : "unknown";
    }

    /// <summary>
    /// Adds one attempt for the IP to the given counter, resetting the IP's window when expired.
    /// </summary>
    /// <param name="store">Counter store to update.</param>
    /// <param name="ipAddress">Normalized IP address.</param>
    /// <param name="window">Window length after which the counter resets.</param>
    /// <returns>The number of attempts recorded within the current window.</returns>
    private static int AddAttempt(ConcurrentDictionary<string, Window> store, string ipAddress, TimeSpan window)
    {
        var now = DateTime.UtcNow;

        // The window entry is reused across requests
        var entry = store.GetOrAdd(ipAddress, _ => new Window { WindowStart = now });

        lock (entry)
        {
            // Expired window: restart the count from zero
            if (now - entry.WindowStart >= window)
            {
                entry.WindowStart = now;
                entry.Count = 0;
            }

            entry.Count++;

            return entry.Count;
        }
    }

    /// <summary>
    /// Reads the current attempt count of the IP, treating an expired window as empty.
    /// </summary>
    /// <param name="store">Counter store to read.</param>
    /// <param name="ipAddress">Normalized IP address.</param>
    /// <param name="window">Window length after which the counter is considered reset.</param>
    /// <returns>The number of attempts within the current window (0 if unknown or expired).</returns>
    private static int GetCount(ConcurrentDictionary<string, Window> store, string ipAddress, TimeSpan window)
    {
        if (!store.TryGetValue(ipAddress, out var entry))
            return 0;

        lock (entry)
        {
            return DateTime.UtcNow - entry.WindowStart >= window ? 0 : entry.Count;
        }
    }

    /// <summary>Removes expired windows from the given store once it reaches <see cref="TrackedKeysLimit"/>.</summary>
    /// <param name="store">Counter store to clean up.</param>
    /// <param name="window">Window length used to decide whether an entry expired.</param>
    private static void Cleanup(ConcurrentDictionary<string, Window> store, TimeSpan window)
    {
        // Sweeping is only worthwhile once the structure outgrows the expected number of active IPs
        if (store.Count < TrackedKeysLimit)
            return;

        var now = DateTime.UtcNow;

        foreach (var key in store.Where(pair => now - pair.Value.WindowStart >= window).Select(pair => pair.Key).ToList())
            store.TryRemove(key, out _);
    }
}
