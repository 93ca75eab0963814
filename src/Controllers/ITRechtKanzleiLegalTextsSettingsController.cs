/*
 * Admin controller for the legal-texts plugin that shows the configuration form, writes posted
 * values into ITRechtKanzleiLegalTextsSettings and offers side actions: API token generation, a
 * JSON self-test request, locale resource restore, log file download and clearing, and trial
 * renewal through _testDataPlugin. Every action requires the manage-settings permission, and most
 * end by redirecting to Configure, where notifications queued through INotificationService appear.
 * Store scope and the matching store come from GetActiveStoreScopeConfigurationAsync. Some
 * settings follow the chosen store scope, others are always written for store 0, and setting
 * writes are followed by clearing the settings caches so later reads see the new values.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Factories;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Logger;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;

public class ITRechtKanzleiLegalTextsSettingsController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Prepended to every resource key this controller looks up, so "ConfigurationSaved" is read as
    /// PluginResourcePrefix + "ConfigurationSaved".
    /// </summary>
    private const string PluginResourcePrefix = "Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.";

    private readonly ZENDATRALogger _logger;
    private readonly ILegalTextsModelFactory _modelFactory;
    private readonly ILocalizationService _localizationService;
    private readonly INopFileProvider _nopFileProvider;
    private readonly INotificationService _notificationService;
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly IStoreContext _storeContext;
    private readonly IStoreService _storeService;
    private readonly LegalTextsSelfTestService _selfTestService;
    private readonly TestDataPlugin _testDataPlugin;

    #endregion

    #region Ctor

    public ITRechtKanzleiLegalTextsSettingsController(ZENDATRALogger zendatraLogger,
        ILegalTextsModelFactory modelFactory,
        ILocalizationService localizationService,
        INopFileProvider fileProvider,
        INotificationService notificationService,
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        IStoreContext storeContext,
        IStoreService storeService,
        LegalTextsSelfTestService selfTestService,
        TestDataPlugin testDataPlugin)
    {
        _logger = zendatraLogger;
        _modelFactory = modelFactory;
        _localizationService = localizationService;
        _nopFileProvider = fileProvider;
        _notificationService = notificationService;
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _storeContext = storeContext;
        _storeService = storeService;
        _selfTestService = selfTestService;
        _testDataPlugin = testDataPlugin;
    }

    #endregion

    #region Methods

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure()
    {
        // A scope of 0 means the all-stores configuration; the factory builds the model, including
        // override flags, for that scope.
        var (storeScope, _) = await GetActiveStoreScopeConfigurationAsync();

        //prepare model
        var model = await _modelFactory.PrepareConfigurationModelAsync(storeScope);

        // Queued after the model is prepared so the licence message shows on this same render.
        await ShowLicenseErrorIfNeededAsync();

        return View(ITRechtKanzleiLegalTextsDefaults.GetViewPath("Configure"), model);
    }

    [HttpPost, ActionName("Configure")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // On invalid input the GET action is reused, which rebuilds the form from stored settings
        // instead of echoing the posted values.
        if (!ModelState.IsValid)
            return await Configure();

        var (storeScope, _) = await GetActiveStoreScopeConfigurationAsync();
        // Loaded for the active scope, so unchanged properties keep the values that scope
        // currently resolves to.
        var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(storeScope);

        //save settings
        settings.Enabled = model.Enabled;
        // Topic ids are clamped from below by NormalizeTopicId, so a value under TopicDoNotImport
        // is stored as TopicDoNotImport.
        settings.TermsTopicId = NormalizeTopicId(model.TermsTopicId);
        settings.PrivacyTopicId = NormalizeTopicId(model.PrivacyTopicId);
        settings.WithdrawalTopicId = NormalizeTopicId(model.WithdrawalTopicId);
        settings.ImprintTopicId = NormalizeTopicId(model.ImprintTopicId);
        settings.UpdateTopicTitle = model.UpdateTopicTitle;
        settings.PublishTopic = model.PublishTopic;
        // Whatever list ParseCountries returns is stored as a single semicolon-joined string.
        settings.AllowedCountries = string.Join(";", LegalTextsApiService.ParseCountries(model.AllowedCountries));
        settings.ShowPdfLink = model.ShowPdfLink;
        settings.AttachPdfToOrderEmail = model.AttachPdfToOrderEmail;

        // With scope 0 each value is saved for all stores; in a store scope the value is saved for
        // that store only when its override flag is set, otherwise the store-specific entry is
        // removed. clearCache is false so the cache is cleared once after all writes.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TermsTopicId, model.TermsTopicId_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PrivacyTopicId, model.PrivacyTopicId_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.WithdrawalTopicId, model.WithdrawalTopicId_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ImprintTopicId, model.ImprintTopicId_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UpdateTopicTitle, model.UpdateTopicTitle_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PublishTopic, model.PublishTopic_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AllowedCountries, model.AllowedCountries_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ShowPdfLink, model.ShowPdfLink_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AttachPdfToOrderEmail, model.AttachPdfToOrderEmail_OverrideForStore, storeScope, false);

        // Hosts may be separated by commas, semicolons, spaces or line breaks; each is trimmed,
        // lower-cased and de-duplicated, so " A.com;b.com a.com" becomes "a.com;b.com".
        var normalizedHosts = string.Join(";", (model.AllowedPdfHosts ?? string.Empty)
            .Split(new[] { ',', ';', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(host => host.Trim().ToLowerInvariant())
            .Where(host => host.Length > 0)
            .Distinct());

        settings.RequireHttps = model.RequireHttps;
        // An empty result falls back to a fixed default host list, so AllowedPdfHosts is never
        // stored empty.
        settings.AllowedPdfHosts = string.IsNullOrEmpty(normalizedHosts) ? "localhost;pdfhost.example" : normalizedHosts;
        // Out-of-range input is pulled into range: 0 versions become 1 and 5000 become 1000;
        // retention accepts 0, and -5 becomes 0.
        settings.HistoryVersionsToKeep = Math.Clamp(model.HistoryVersionsToKeep, 1, 1000);
        settings.LogRetentionDays = Math.Clamp(model.LogRetentionDays, 0, 3650);
        settings.showDebugInfo = model.showDebugInfo;
        settings.SerialNumber = model.SerialNumber?.Trim() ?? string.Empty;

        // These six values are saved for store 0 regardless of the chosen scope, so they act as
        // global settings.
        await _settingService.SaveSettingAsync(settings, x => x.RequireHttps, 0, clearCache: false);
        await _settingService.SaveSettingAsync(settings, x => x.AllowedPdfHosts, 0, clearCache: false);
        await _settingService.SaveSettingAsync(settings, x => x.HistoryVersionsToKeep, 0, clearCache: false);
        await _settingService.SaveSettingAsync(settings, x => x.LogRetentionDays, 0, clearCache: false);
        await _settingService.SaveSettingAsync(settings, x => x.showDebugInfo, 0, clearCache: false);
        await _settingService.SaveSettingAsync(settings, x => x.SerialNumber, 0, clearCache: false);

        //now clear settings cache
        await _settingService.ClearCacheAsync();
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
        // Runs last, after the new serial number and other values are stored and the caches
        // cleared.
        await _testDataPlugin.RefreshRegisterAsync();

        // The notification survives the redirect and is displayed on the reloaded configuration
        // page.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync(PluginResourcePrefix + "ConfigurationSaved"));

        return RedirectToConfiguration();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> GenerateToken()
    {
        try
        {
            // Loaded without a store id and saved for store 0, so the token is global; any
            // existing token is overwritten.
            var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>();
            settings.ApiToken = ITRechtKanzleiLegalTextsDefaults.GenerateToken();
            await _settingService.SaveSettingAsync(settings, x => x.ApiToken, 0, false);
            await _settingService.ClearCacheAsync();
            await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync(PluginResourcePrefix + "TokenGenerated"));
        }
        catch (Exception exception)
        {
            // Any failure becomes an error notification, and the redirect below still runs.
            await _notificationService.ErrorNotificationAsync(exception);
        }

        return RedirectToConfiguration();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> SendTest(string testAction, int typeId, int languageId, bool write)
    {
        try
        {
            // This action answers with JSON of the form { success, message, response } and never
            // redirects, including on errors.
            var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>();
            if (string.IsNullOrWhiteSpace(settings.ApiToken))
            {
                var missingToken = await _localizationService.GetResourceAsync(PluginResourcePrefix + "MissingToken");
                return Json(new { success = false, message = missingToken, response = string.Empty });
            }

            // Null input, or anything that after trimming and lower-casing is neither the
            // account-list nor the push action, is treated as a credentials check.
            var action = (testAction ?? string.Empty).Trim().ToLowerInvariant();
            if (action != ITRechtKanzleiLegalTextsDefaults.TEST_ACTION_GET_ACCOUNT_LIST && action != ITRechtKanzleiLegalTextsDefaults.TEST_ACTION_PUSH)
                action = ITRechtKanzleiLegalTextsDefaults.TEST_ACTION_CHECK_CREDENTIALS;

            // A typeId that is not a defined LegalTextType value falls back to Terms.
            var type = Enum.IsDefined(typeof(Domain.LegalTextType), typeId)
                ? (Domain.LegalTextType)typeId
                : Domain.LegalTextType.Terms;

            // The resolved store is passed, which is the current store when the scope is all
            // stores.
            var (_, store) = await GetActiveStoreScopeConfigurationAsync();
            var (success, errorCode, message, response) = await _selfTestService.SendAsync(store, action, type, languageId, write);

            string notification;
            // success has three states: true, false with an error code, and null, which is
            // reported with the request-error text.
            if (success == true)
            {
                notification = await _localizationService.GetResourceAsync(PluginResourcePrefix + "Test.Success") +
                               (string.IsNullOrEmpty(message) ? string.Empty : " " + message);
            }
            else if (success == false)
            {
                // The Test.Error resource is formatted with the error code as {0} and the message
                // as {1}.
                notification = string.Format(await _localizationService.GetResourceAsync(PluginResourcePrefix + "Test.Error"),
                    errorCode,
                    message);
            }
            else
            {
                notification = string.Format(await _localizationService.GetResourceAsync(PluginResourcePrefix + "Test.RequestError"), message);
            }

            // A null success is sent to the client as false.
            return Json(new { success = success == true, message = notification, response = response ?? string.Empty });
        }
        catch (Exception exception)
        {
            // Exceptions are reported with the same request-error text as a null success, filled
            // with the exception message.
            var requestError = await _localizationService.GetResourceAsync(PluginResourcePrefix + "Test.RequestError");
            return Json(new { success = false, message = string.Format(requestError, exception.Message), response = string.Empty });
        }
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> RestoreDefaultResources()
    {
        try
        {
            // Reinstalls the plugin's locale resources; failures are turned into an error
            // notification.
            await InstallLocaleResources.InstallAsync();
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync(PluginResourcePrefix + "ResourcesDefaultsRestored"));
        }
        catch (Exception exception)
        {
            await _notificationService.ErrorNotificationAsync(exception);
        }

        return RedirectToConfiguration();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public IActionResult ClearLogFile()
    {
        _logger.ClearLogFile();
        return RedirectToConfiguration();
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> GetLogFile()
    {
        // When the logger returns null the action just redirects to the configuration page without
        // a message.
        var bytes = await _logger.ReadAllBytesAsync();
        if (bytes != null)
        {
            // The download name is the file-name part of the logger's log file path.
            return File(bytes, MimeTypes.TextPlain, _nopFileProvider.GetFileName(_logger.GetLogFilePath()));
        }

        return RedirectToConfiguration();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> ExtendTrial()
    {
        // On failure, errors are shown only when _testDataPlugin reports some; otherwise the
        // redirect happens silently.
        var result = await _testDataPlugin.RenewTrialPeriodAsync();
        if (!result)
        {
            if (_testDataPlugin.HasErrors())
            {
                foreach (var error in _testDataPlugin.GetErrors())
                    _notificationService.ErrorNotification(error);
            }
        }
        else
            _notificationService.SuccessNotification(await LocalizeAsync("LicenseChanged"));

        return RedirectToConfiguration();
    }

    #endregion

    #region Utilities

    private IActionResult RedirectToConfiguration()
    {
        // Targets the Configure action in the admin area, which every redirecting action here uses
        // to return to the form.
        return RedirectToAction("Configure", "ITRechtKanzleiLegalTextsSettings", new { area = AreaNames.ADMIN });
    }

    private async Task<string> LocalizeAsync(string key)
    {
        return await _localizationService.GetResourceAsync(PluginResourcePrefix + key);
    }

    private async Task<(int storeScope, Store store)> GetActiveStoreScopeConfigurationAsync()
    {
        // The returned scope is 0 when the admin is editing the all-stores configuration.
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var store = storeScope > 0
            ? await _storeService.GetStoreByIdAsync(storeScope)
            : null;

        // Falls back to the current store when the scope is 0 or no store exists with that id, so
        // store is not left null by this method.
        store ??= await _storeContext.GetCurrentStoreAsync();

        return (storeScope, store);
    }

    private static int NormalizeTopicId(int topicId)
    {
        // Any id smaller than TopicDoNotImport becomes TopicDoNotImport; larger ids pass through
        // unchanged.
        return Math.Max(ITRechtKanzleiLegalTextsDefaults.TopicDoNotImport, topicId);
    }

    private async Task ShowLicenseErrorIfNeededAsync()
    {
        // Only a non-empty message produces an error notification; null or empty means nothing is
        // shown.
        var messageAboutLicence = await _testDataPlugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(messageAboutLicence))
            _notificationService.ErrorNotification(messageAboutLicence);
    }

    #endregion
}
