using System.Globalization;
using LicenseServer;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

/// <summary>
/// Licence of the plugin: its status comes from the answers of the licence server only; the last
/// answer is kept in the generic attribute "&lt;system name&gt;.Configuration.ControlState"
/// </summary>
public class TestDataPlugin
{
    #region Fields

    private readonly IRepository<GenericAttribute> _genericAttributeRepository;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly LicenseServerClient _licenseServer;
    private readonly List<string> _errors = new();

    #endregion

    #region Ctor

    public TestDataPlugin(IRepository<GenericAttribute> genericAttributeRepository,
        ISettingService settingService,
        IStoreContext storeContext,
        LicenseServerClient licenseServer)
    {
        _genericAttributeRepository = genericAttributeRepository;
        _settingService = settingService;
        _storeContext = storeContext;
        _licenseServer = licenseServer;
    }

    #endregion

    #region Utilities

    private static string StateKey => PluginLog.SystemName + ".Configuration.ControlState";

    /// <summary>Keeps the answer of the licence server: status, trial end and reason</summary>
    private async Task<LicenseStatus> KeepAnswerAsync(LicenseAnswer answer, string serialNumber)
    {
        var status = answer.Granted
            ? LicenseStatus.Registered
            : string.IsNullOrEmpty(serialNumber) ? LicenseStatus.TrialExpired : LicenseStatus.Expired;
        if (!answer.Granted && !string.IsNullOrEmpty(answer.Reason))
            _errors.Add(answer.Reason);

        var value = string.Join("|", (int)status,
            answer.TrialPeriodEnd?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty, answer.Reason ?? string.Empty);
        var state = _genericAttributeRepository.Table.FirstOrDefault(attribute => attribute.Key == StateKey);
        if (state == null)
            await _genericAttributeRepository.InsertAsync(new GenericAttribute { KeyGroup = "Plugin", Key = StateKey, Value = value }, false);
        else
        {
            state.Value = value;
            await _genericAttributeRepository.UpdateAsync(state, false);
        }

        return status;
    }

    private string[] GetState() =>
        _genericAttributeRepository.Table.FirstOrDefault(attribute => attribute.Key == StateKey)?.Value?.Split('|', 3);

    private async Task<string> GetSerialNumberAsync() =>
        (await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>()).SerialNumber ?? string.Empty;

    #endregion

    #region Methods

    /// <summary>Status of the licence, as the licence server answered for the serial number and store URL</summary>
    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        var serialNumber = await GetSerialNumberAsync();
        return await KeepAnswerAsync(await _licenseServer.CheckAsync(serialNumber, await GetStoreUrlAsync()), serialNumber);
    }

    /// <summary>Text about the licence for every status but a registered licence</summary>
    public async Task<string> GetMessageAboutLicenceAsync()
    {
        var message = await GetLicenseStatusAsync() switch
        {
            LicenseStatus.Registered => null,
            _ => LtiMessages.LicenceExpired
        };
        var reason = GetState()?.ElementAtOrDefault(2);

        return message == null || string.IsNullOrEmpty(reason) ? message : $"{message} {reason}";
    }

    /// <summary>Registers the serial number of the settings for the store URL</summary>
    public async Task<bool> RefreshRegisterAsync()
    {
        var serialNumber = await GetSerialNumberAsync();
        if (string.IsNullOrEmpty(serialNumber))
            return await GetLicenseStatusAsync() == LicenseStatus.Registered;

        return await KeepAnswerAsync(await _licenseServer.RegisterAsync(serialNumber, await GetStoreUrlAsync()), serialNumber) == LicenseStatus.Registered;
    }

    /// <summary>Asks the licence server to extend the trial period</summary>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        return await KeepAnswerAsync(await _licenseServer.RenewTrialAsync(await GetStoreUrlAsync()), await GetSerialNumberAsync()) == LicenseStatus.Registered;
    }

    public bool HasErrors() => _errors.Any();

    public IList<string> GetErrors() => _errors.Distinct().ToList();

    /// <summary>URL of the store the licence is bound to</summary>
    public async Task<string> GetStoreUrlAsync() => (await _storeContext.GetCurrentStoreAsync())?.Url ?? string.Empty;

    /// <summary>End of the trial period as the licence server confirmed it, null without one</summary>
    public string GetTrialPeriodEnd()
    {
        var end = GetState()?.ElementAtOrDefault(1);
        return string.IsNullOrEmpty(end) ? null : DateTime.Parse(end, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToString("d", CultureInfo.InvariantCulture);
    }

    #endregion
}
