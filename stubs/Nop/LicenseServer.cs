// Stand-in for the licence server that the plugin's licence class asks. That server is outside and
// can't be had here: this stand-in refuses every request with a reason.
namespace LicenseServer;

/// <summary>Answer of the licence server</summary>
public record LicenseAnswer(bool Granted, string Reason, DateTime? TrialPeriodEnd);

/// <summary>Client of the licence server</summary>
public class LicenseServerClient
{
    private static LicenseAnswer Refuse(string what) =>
        new(false, $"The licence server refused the {what}: it cannot be reached from this shop.", null);

    /// <summary>Checks the licence or trial of a store URL</summary>
    public Task<LicenseAnswer> CheckAsync(string serialNumber, string storeUrl) => Task.FromResult(Refuse("licence check"));

    /// <summary>Registers a serial number for a store URL</summary>
    public Task<LicenseAnswer> RegisterAsync(string serialNumber, string storeUrl) => Task.FromResult(Refuse("registration"));

    /// <summary>Extends the trial period of a store URL</summary>
    public Task<LicenseAnswer> RenewTrialAsync(string storeUrl) => Task.FromResult(Refuse("trial extension"));
}
