/*
 * Checks that the plugin is installed, then runs two maintenance steps in turn: deleting old API
 * log rows, then trimming the stored legal text history to the configured number of versions. Each
 * step has its own try/catch, so a failure is logged through ILogger and the next step still runs.
 * Only a failure of the installation check ends the run early. Settings are loaded again on each
 * execution.
 */
using System;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts
{
    /// <summary>
    /// Represents a maintenance task that deletes old log rows and trims the legal text history
    /// </summary>
    public class ITRechtKanzleiLegalTextsTask : IScheduleTask
    {
        private readonly ILegalTextLogService _logService;
        private readonly ILegalTextService _legalTextService;
        private readonly ILogger _logger;
        private readonly IPluginService _pluginService;
        private readonly ISettingService _settingService;

        public ITRechtKanzleiLegalTextsTask(ILegalTextLogService logService, ILegalTextService legalTextService, ILogger logger, IPluginService pluginService, ISettingService settingService)
        {
            this._logService = logService;
            this._legalTextService = legalTextService;
            this._logger = logger;
            this._pluginService = pluginService;
            this._settingService = settingService;
        }

        /// <summary>
        /// Executes maintenance: deletes old log rows and trims older versions of stored legal texts
        /// </summary>
        public async Task ExecuteAsync()
        {
            try
            {
                // InstalledOnly mode, plus the Installed check below, means that maintenance runs
                // only when the plugin is installed. Otherwise the method returns without logging
                // anything.
                var descriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
                if (descriptor == null || !descriptor.Installed)
                    return;

            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"{PluginLog.SystemName} - error checking plugin installation", ex);
                return;
            }

            // This is a separate try block, so an exception while deleting log rows is logged and
            // history trimming still runs afterwards.
            try
            {
                await _logService.DeleteOldRecordsAsync();
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"{PluginLog.SystemName} - maintenance error", ex);
            }

            try
            {
                // HistoryVersionsToKeep is passed on as stored, with no range check here. A zero
                // or negative value reaches TrimHistoryAsync unchanged.
                var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>();
                await _legalTextService.TrimHistoryAsync(settings.HistoryVersionsToKeep);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"{PluginLog.SystemName} - history trim error", ex);
            }
        }
    }
}
