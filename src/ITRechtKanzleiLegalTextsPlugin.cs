/*
 * Runs the legal texts plugin's install, uninstall and update lifecycle and registers it as a
 * widget for the bottom of the topic details page. Install adds the locale resources and saves a
 * full settings object with a newly generated API token. It also adds the plugin to the active
 * widgets and creates its schedule task if missing. Uninstall deletes generated PDF downloads and
 * files, then removes the locales, task, widget entry, settings and the plugin's stored
 * configuration state. Update rewrites locales and, when the stored settings version is older than
 * the release version, stamps the new version.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Logger;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Components;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Topics;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Cms;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Topics;
using Nop.Web.Framework.Infrastructure;
using Nop.Services.Media;
using Nop.Services.Stores;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using System.Linq.Expressions;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

/// <summary>
/// Represents the legal texts synchronization plugin.
/// </summary>
public class ITRechtKanzleiLegalTextsPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    #region Fields

    private readonly ILogger _logger;
    private readonly INopFileProvider _fileProvider;
    private readonly IRepository<GenericAttribute> _genericAttributeRepository;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly ISettingService _settingService;
    private readonly ITopicService _topicService;
    private readonly IWebHelper _webHelper;
    /// <summary>
    /// The shared widget settings are edited in place by install and uninstall, which add or remove
    /// the plugin system name and then persist them.
    /// </summary>
    private readonly WidgetSettings _widgetSettings;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="ITRechtKanzleiLegalTextsPlugin"/> class.
    /// </summary>
    public ITRechtKanzleiLegalTextsPlugin(ILogger logger,
        INopFileProvider fileProvider,
        IRepository<GenericAttribute> genericAttributeRepository,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        ITopicService topicService,
        IWebHelper webHelper,
        WidgetSettings widgetSettings)
    {
        _logger = logger;
        _fileProvider = fileProvider;
        _genericAttributeRepository = genericAttributeRepository;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _topicService = topicService;
        _webHelper = webHelper;
        _widgetSettings = widgetSettings;
    }

    #endregion Ctor
    #region Methods


    public override string GetConfigurationPageUrl()
    {
        // The route pattern is appended to the store location without any separator, so the two
        // parts must already fit together.
        return $"{_webHelper.GetStoreLocation()}{RouteNames.Configure.RoutePattern}";
    }

    #region IWidgetPlugin Methods

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // The plugin shows in only one zone, at the bottom of customer topic pages.
        return Task.FromResult<IList<string>>([PublicWidgetZones.CustomerTopicDetailsBottom]);
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // A null zone throws, but every non-null zone gets the same view component.
        ArgumentNullException.ThrowIfNull(widgetZone);

        return typeof(ITRechtKanzleiLegalTextsViewComponent);
    }

    /// <summary>
    /// Hidden from the admin widget list, so activation depends on the entry that InstallAsync
    /// adds.
    /// </summary>
    public bool HideInWidgetList => true;

    #endregion

    /// <summary>
    /// Install plugin
    /// </summary>
    /// <returns>Result</returns>
    public override async Task InstallAsync()
    {

        //install locales
        await InstallLocaleResources.InstallAsync();

        // Get all topics
        var topics = await _topicService.GetAllTopicsAsync(0, true, true);
        // Matches system names without regard to case and picks the lowest Id when several topics
        // match, for example Ids 7 and 3 give 3. When nothing matches, the result is 0, which
        // leaves that topic unassigned.
        int GetId(string systemName)
        {
            return topics.Where(topic => string.Equals(topic.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase))
                .OrderBy(topic => topic.Id).FirstOrDefault()?.Id ?? 0;
        }
        
        // The token is generated again on every install, so a reinstall replaces the old token.
        // Version is stamped with the release version, so UpdateAsync finds no migration pending
        // after a fresh install.
        var settings = new ITRechtKanzleiLegalTextsSettings()
        {
            Enabled = true,
            ApiToken = ITRechtKanzleiLegalTextsDefaults.GenerateToken(),
            RequireHttps = true,
            AllowedPdfHosts = "*.itrecht-kanzlei.de, *.itrecht-kanzlei-dr-buecker.biz",
            TermsTopicId = GetId(ITRechtKanzleiLegalTextsDefaults.TermsTopicSystemName),
            PrivacyTopicId = GetId(ITRechtKanzleiLegalTextsDefaults.PrivacyTopicSystemName),
            WithdrawalTopicId = 0,
            ImprintTopicId = 0,
            UpdateTopicTitle = true,
            PublishTopic = true,
            AllowedCountries = string.Empty,
            ShowPdfLink = true,
            AttachPdfToOrderEmail = true,
            HistoryVersionsToKeep = ITRechtKanzleiLegalTextsDefaults.DefaultHistoryVersionsToKeep,
            LogRetentionDays = ITRechtKanzleiLegalTextsDefaults.DefaultLogRetentionDays,
            showDebugInfo = false,
            SerialNumber = string.Empty,
            Version = PluginLog.ReleaseVersion
        };

        await _settingService.SaveSettingAsync(settings);

        // The membership check keeps a reinstall from adding the system name twice.
        if (!_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            _widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
            await _settingService.SaveSettingAsync(_widgetSettings);
        }

        // The task is inserted only when none of this type exists. StopOnError false keeps it
        // scheduled after a failed run.
        var scheduleTask = await _scheduleTaskService.GetTaskByTypeAsync(ITRechtKanzleiLegalTextsDefaults.TaskType);
        if (scheduleTask == null)
        {
            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = ITRechtKanzleiLegalTextsDefaults.TaskName,
                Seconds = ITRechtKanzleiLegalTextsDefaults.TaskSeconds,
                Type = ITRechtKanzleiLegalTextsDefaults.TaskType,
                Enabled = true,
                StopOnError = false
            });
        }

        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall plugin
    /// </summary>
    /// <returns>Result</returns>
    public override async Task UninstallAsync()
    {
        // Cleaning up files is best effort: any exception is logged as a warning, and the rest of
        // the uninstall still runs.
        try
        {
            // The services are resolved from the engine at call time, not injected through the
            // constructor.
            var legalTextService = EngineContext.Current.Resolve<ILegalTextService>();
            var pdfService = EngineContext.Current.Resolve<LegalTextsPdfService>();
            // Download ids from legal texts and email attachments are merged, non-positive ids are
            // dropped and duplicates removed, so each download is deleted once. For example, texts
            // [5, 0] and attachments [5, 9] give [5, 9].
            var activeDownloadIds = (await legalTextService.GetAllLegalTextsAsync())
                .Select(text => text.PdfDownloadId)
                .Concat((await legalTextService.GetAllEmailAttachmentsAsync()).Select(attachment => attachment.DownloadId))
                .Where(id => id > 0)
                .Distinct()
                .ToList();

            foreach (var downloadId in activeDownloadIds)
                await pdfService.DeleteDownloadAsync(downloadId);

            // The whole PDF folder under the plugin directory is removed after its download
            // records are deleted.
            var pdfRoot = _fileProvider.MapPath("~/Plugins/MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts/Pdf");
            if (_fileProvider.DirectoryExists(pdfRoot))
                _fileProvider.DeleteDirectory(pdfRoot);

        }
        catch (Exception exception)
        {
            await _logger.WarningAsync($"{PluginLog.SystemName}: could not clean up generated legal text files. {exception.Message}", exception);
        }

        //locales
        await InstallLocaleResources.UnInstallAsync(PluginLog.SystemName);

        // This step undoes the schedule task that InstallAsync created, if it still exists.
        var scheduleTask = await _scheduleTaskService.GetTaskByTypeAsync(ITRechtKanzleiLegalTextsDefaults.TaskType);
        if (scheduleTask != null)
            await _scheduleTaskService.DeleteTaskAsync(scheduleTask);

        // Removes the widget entry that was added at install and saves only when the name was
        // present.
        if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            _widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
            await _settingService.SaveSettingAsync(_widgetSettings);
        }

        //settings
        await _settingService.DeleteSettingAsync<ITRechtKanzleiLegalTextsSettings>();

        // Deletes every generic attribute with this key, whatever entity it belongs to.
        await _genericAttributeRepository.DeleteAsync(x => x.Key == PluginDescriptor.SystemName + ".Configuration.ControlState");
        
        await base.UninstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Resolved from the engine here, although the same service is also held in
        // _settingService.
        var settingsService = EngineContext.Current.Resolve<ISettingService>();

        var settings = await settingsService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>();
        // For example, a stored version lower than the release version sets the flag. Settings
        // saved by InstallAsync already carry the release version, so they do not.
        var needsMigration = settings.Version < PluginLog.ReleaseVersion; // < 1.00 → beim ersten Update 1.00 Migrationen verarbeiten

        // Locales are updated on every call, and the flag tells the locale updater whether
        // migration steps apply.
        await InstallLocaleResources.UpdateAsync(needsMigration);
        
        if (needsMigration)
        {
            // nach Abschluss Version in Settings hochziehen
            settings.Version = PluginLog.ReleaseVersion;
            // Only the Version property is written back, and the cache is cleared so that later
            // loads see the new value.
            await settingsService.SaveSettingAsync(settings, x => x.Version);
            await settingsService.ClearCacheAsync();
        }

        // The base update runs last, after the locales and the settings version have been handled.
        await base.UpdateAsync(currentVersion, targetVersion);
    }
    #endregion
}
