/*
 * Checks what plugin install, update and uninstall leave behind, and what the scheduled task
 * cleans up. Schema checks read the SQLite file under App_Data directly and list tables and
 * indexes by table name. Resource checks rely on the localization service returning the key itself
 * when no resource exists. The task is started through the admin RunTask action and the plugin is
 * removed through the admin Uninstall action; UninstallTests reuses the schema query to show every
 * table and index is gone.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;
using Xunit;

namespace Plugin.Tests;

public class InstallTests : IClassFixture<HostFactory>
{
    private const string MenuTitle = "Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.Title";
    private readonly HostFactory _host;

    public InstallTests(HostFactory host) => _host = host;

    /// <summary>
    /// LIKE 'LegalText%' matches every table whose name starts with LegalText, and rows for those
    /// tables include their indexes; names starting with sqlite, such as automatic indexes, are
    /// left out.
    /// </summary>
    public static List<string> SchemaObjects()
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(AppContext.BaseDirectory, "App_Data", "nop.db")}");
        connection.Open();
        using var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE tbl_name LIKE @prefix AND name NOT LIKE 'sqlite%'", connection);
        command.Parameters.AddWithValue("@prefix", "LegalText%");
        using var reader = command.ExecuteReader();
        var names = new List<string>();
        while (reader.Read())
            names.Add(reader.GetString(0));
        return names;
    }

    public Task<string> ResourceAsync(string key) => _host.InScope(sp => sp.GetRequiredService<ILocalizationService>().GetResourceAsync(key));

    [Fact]
    public async Task InstallCreatesSettingsResourcesWidgetTaskAndSchema()
    {
        var settings = await _host.SettingsAsync();
        // Install generates a 32-character API token and maps terms and privacy to topics 1 and 2,
        // leaving withdrawal and imprint at 0.
        Assert.Equal(32, settings.ApiToken.Length);
        Assert.Equal((1, 2, 0, 0), (settings.TermsTopicId, settings.PrivacyTopicId, settings.WithdrawalTopicId, settings.ImprintTopicId));
        Assert.Equal("IT-Recht Kanzlei Legal Texts", await ResourceAsync(MenuTitle));
        Assert.Contains(PluginLog.SystemName, (await _host.Services.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        var task = await _host.InScope(sp => sp.GetRequiredService<IScheduleTaskService>().GetTaskByTypeAsync(ITRechtKanzleiLegalTextsDefaults.TaskType));
        Assert.Equal(ITRechtKanzleiLegalTextsDefaults.TaskSeconds, task.Seconds);
        // Ordinal sorting puts the upper-case IX_ index names before the table names.
        Assert.Equal(new[]
        {
            "IX_ZENDATRA_ITRK_EmailAttachment_Store_Language", "IX_ZENDATRA_ITRK_History_Topic_Language", "IX_ZENDATRA_ITRK_LegalText_Store_Type_Language",
            "IX_ZENDATRA_ITRK_Log_CreatedOnUtc", "LegalText", "LegalTextEmailAttachment", "LegalTextHistory", "LegalTextLog"
        }, SchemaObjects().OrderBy(name => name, StringComparer.Ordinal));
    }

    [Fact]
    public async Task UpdateFromAnOlderVersionAddsTheResourcesAndRaisesTheVersion()
    {
        await _host.InScope(async sp =>
        {
            var settingService = sp.GetRequiredService<ISettingService>();
            var settings = await settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>();
            // Setting Version to 90 and deleting a resource makes the installed plugin look older
            // and incomplete.
            settings.Version = 90;
            await settingService.SaveSettingAsync(settings, x => x.Version);
            await sp.GetRequiredService<ILocalizationService>().DeleteLocaleResourcesAsync(MenuTitle);
            return 0;
        });
        // With the resource gone, the lookup returns its key.
        Assert.Equal(MenuTitle, await ResourceAsync(MenuTitle));

        await _host.InScope(async sp => { await sp.GetRequiredService<ITRechtKanzleiLegalTextsPlugin>().UpdateAsync("0.90", "1.00"); return 0; });
        Assert.Equal("IT-Recht Kanzlei Legal Texts", await ResourceAsync(MenuTitle));
        Assert.Equal(100, (await _host.SettingsAsync()).Version);
    }

    [Fact]
    public async Task TheTaskDeletesLogRowsPastRetentionAndTrimsTheHistory()
    {
        await _host.InScope(async sp =>
        {
            var log = sp.GetRequiredService<IRepository<LegalTextLog>>();
            // One row is 400 days old and one is 10 days old; only the recent one may survive the
            // task.
            await log.InsertAsync(new LegalTextLog { CreatedOnUtc = DateTime.UtcNow.AddDays(-400), Message = "old" });
            await log.InsertAsync(new LegalTextLog { CreatedOnUtc = DateTime.UtcNow.AddDays(-10), Message = "recent" });
            var history = sp.GetRequiredService<IRepository<LegalTextHistory>>();
            // Twelve versions of topic 1's own fields, v0 oldest, plus one row for language 2.
            for (var i = 0; i < 12; i++)
                await history.InsertAsync(new LegalTextHistory { TopicId = 1, LanguageId = 0, OldTitle = $"v{i}", CreatedOnUtc = DateTime.UtcNow.AddMinutes(i) });
            await history.InsertAsync(new LegalTextHistory { TopicId = 1, LanguageId = 2, OldTitle = "de", CreatedOnUtc = DateTime.UtcNow });
            return 0;
        });

        var page = await (await _host.Client().PostAsync("/Admin/RunTask", HostFactory.Form())).Content.ReadAsStringAsync();
        Assert.Contains("has run", page);
        Assert.Equal(new[] { "recent" }, (await _host.LogAsync()).Select(l => l.Message));
        var kept = await _host.InScope(sp => Task.FromResult(sp.GetRequiredService<IRepository<LegalTextHistory>>().Table.ToList()));
        // Trimming is per topic and language: the twelve language 0 rows drop to ten by removing
        // v0 and v1, and the single language 2 row stays, giving 11.
        Assert.Equal(11, kept.Count);
        Assert.DoesNotContain(kept, h => h.OldTitle is "v0" or "v1");
    }
}

public class UninstallTests : IClassFixture<HostFactory>
{
    private readonly HostFactory _host;

    public UninstallTests(HostFactory host) => _host = host;

    [Fact]
    public async Task UninstallRemovesEverythingAndTheTaskThenDoesNothing()
    {
        // The import leaves a PDF download that uninstall must remove.
        await _host.ImportAsync(HostFactory.Push("agb", "AGB", pdf: _host.SamplePdf("AGB")));
        await _host.InScope(async sp => { await sp.GetRequiredService<IRepository<LegalTextLog>>().InsertAsync(new LegalTextLog { CreatedOnUtc = DateTime.UtcNow.AddDays(-400) }); return 0; });

        var page = await (await _host.Client().PostAsync("/Admin/Uninstall", HostFactory.Form())).Content.ReadAsStringAsync();
        Assert.Contains("has been uninstalled", page);

        // A null token shows the settings were deleted; the resource lookup falling back to its
        // key shows the resources were removed.
        Assert.Null((await _host.SettingsAsync()).ApiToken);
        Assert.Equal("Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.Title",
            await _host.InScope(sp => sp.GetRequiredService<ILocalizationService>().GetResourceAsync("Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.Title")));
        Assert.DoesNotContain(PluginLog.SystemName, (await _host.Services.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        Assert.Null(await _host.InScope(sp => sp.GetRequiredService<IScheduleTaskService>().GetTaskByTypeAsync(ITRechtKanzleiLegalTextsDefaults.TaskType)));
        Assert.Empty(await _host.InScope(sp => Task.FromResult(sp.GetRequiredService<IRepository<Download>>().Table.ToList())));
        Assert.Empty(InstallTests.SchemaObjects());

        // The task is built from the scope's services with ActivatorUtilities, since uninstall
        // deleted its schedule entry; afterwards the log must hold exactly one row.
        await _host.InScope(async sp => { await ActivatorUtilities.CreateInstance<ITRechtKanzleiLegalTextsTask>(sp).ExecuteAsync(); return 0; });
        Assert.Single(await _host.LogAsync());
    }
}
