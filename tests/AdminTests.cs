/*
 * Integration tests that drive the plugin's admin pages over HTTP and then check the effect
 * through the fixture's helpers: SettingsAsync, LogAsync, and InScope, which runs code against the
 * host's services. Each class gets its own HostFactory through IClassFixture, so tests in a class
 * share one shop and one log. A test that adds data must remove it, or later counts in that class
 * change. ConnectionTests starts Kestrel on a free port (port 0) so the plugin's outgoing call can
 * reach this same host over loopback.
 */
using System.Net;
using System.Text.Json;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Topics;
using Xunit;

namespace Plugin.Tests;

public class AdminTests : IClassFixture<HostFactory>
{
    private const string Settings = "/Admin/ITRechtKanzleiLegalTextsSettings/";
    private const string Log = "/Admin/ITRechtKanzleiLegalTextsLog/";
    private const string Texts = "/Admin/AdminITRechtKanzleiLegalTexts/";
    private readonly HostFactory _host;

    public AdminTests(HostFactory host) => _host = host;

    [Fact]
    public async Task EveryPageOfTheMenuOpensForAnEmptyShop()
    {
        var admin = await (await _host.Client().GetAsync("/Admin")).Content.ReadAsStringAsync();
        // Captures admin paths whether they are written relative or with the localhost prefix. The
        // next assertion expects exactly these four in this order, so any other /Admin link on the
        // page makes this test fail.
        var links = System.Text.RegularExpressions.Regex.Matches(admin, "href=\"(?:http://localhost)?(/Admin/[^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(new[] { Texts + "Search", Texts + "Index", Log + "List", Settings + "Configure" }, links);
        // The extra link opens the page for one concrete text (topic 1, language 1), which the
        // menu does not link to.
        foreach (var link in links.Append(Texts + "Search?topicId=1&languageId=1"))
            Assert.Equal(HttpStatusCode.OK, (await _host.Client().GetAsync(link)).StatusCode);
        // With no imported texts, the JSON grid reports zero rows.
        Assert.Equal(0, (await _host.JsonAsync(Texts + "DocumentList", ("Length", "10"))).GetProperty("RecordsTotal").GetInt32());
    }

    [Fact]
    public async Task SavingInAStoreScopeChangesThatStoreOnlyGenerateTokenChangesTheTokenAndRestoreBringsBackTheResources()
    {
        var second = await _host.AddStoreAsync();
        try
        {
            var client = _host.Client();
            // The storeScope cookie puts the settings page in the second store's scope for every
            // request made by this client.
            client.DefaultRequestHeaders.Add("Cookie", $"storeScope={second.Id}");
            // Only Enabled carries an _OverrideForStore flag. The assertions below expect only
            // Enabled to change for the second store, while the default store keeps Enabled true
            // and TermsTopicId 1 even though 2 was posted.
            var response = await client.PostAsync(Settings + "Configure", HostFactory.Form(("Enabled", "false"), ("Enabled_OverrideForStore", "true"),
                ("TermsTopicId", "2"), ("PrivacyTopicId", "2"), ("WithdrawalTopicId", "0"), ("ImprintTopicId", "-1"), ("AllowedCountries", "de at"),
                ("RequireHttps", "true"), ("HistoryVersionsToKeep", "5"), ("LogRetentionDays", "30")));
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);

            Assert.False((await _host.SettingsAsync(second.Id)).Enabled);
            Assert.True((await _host.SettingsAsync()).Enabled);
            Assert.Equal(1, (await _host.SettingsAsync()).TermsTopicId);
            Assert.Equal(5, (await _host.SettingsAsync()).HistoryVersionsToKeep);

            // After the redirect, the next GET shows the saved notice and renders the override
            // checkbox, because a store scope is still active.
            var page = await (await client.GetAsync(Settings + "Configure")).Content.ReadAsStringAsync();
            Assert.Contains("The configuration has been saved.", page);
            Assert.Contains("name=\"Enabled_OverrideForStore\"", page);
        }
        finally
        {
            // Runs even when an assertion fails, so the shared host is left with its single store
            // for the other tests in this class.
            await _host.InScope(async sp => { await sp.GetRequiredService<IRepository<Store>>().DeleteAsync(second); return 0; });
        }

        // GenerateToken must replace ApiToken with a new 32-character value.
        var token = (await _host.SettingsAsync()).ApiToken;
        await _host.Client().PostAsync(Settings + "GenerateToken", HostFactory.Form());
        var newToken = (await _host.SettingsAsync()).ApiToken;
        Assert.NotEqual(token, newToken);
        Assert.Equal(32, newToken.Length);

        const string resource = "Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.Enabled";
        // Deletes one locale resource, then checks that RestoreDefaultResources writes it back
        // with its English text.
        await _host.InScope(async sp => { await sp.GetRequiredService<ILocalizationService>().DeleteLocaleResourcesAsync(resource); return 0; });
        Assert.Equal(HttpStatusCode.Redirect, (await _host.Client().PostAsync(Settings + "RestoreDefaultResources", HostFactory.Form())).StatusCode);
        Assert.Equal("Enabled", await _host.InScope(sp => sp.GetRequiredService<ILocalizationService>().GetResourceAsync(resource)));
    }

    [Fact]
    public async Task TheLogListFiltersByResultTypeStoreAndDateAndItsRowsCanBeDeleted()
    {
        var today = DateTime.UtcNow.Date;
        // The posted request adds one log row, so with the two inserted rows the unfiltered list
        // totals 3.
        await _host.PostAsync("<request/>");
        await _host.InScope(async sp =>
        {
            var repository = sp.GetRequiredService<IRepository<LegalTextLog>>();
            await repository.InsertAsync(new LegalTextLog { CreatedOnUtc = DateTime.UtcNow, StoreId = 1, Result = LegalTextLogResult.Updated, TextTypeId = (int)LegalTextType.Terms, Action = "push" });
            // Backdated by three days and in store 2, so the store and date filters below can each
            // isolate it.
            await repository.InsertAsync(new LegalTextLog { CreatedOnUtc = today.AddDays(-3), StoreId = 2, Result = LegalTextLogResult.Updated, TextTypeId = (int)LegalTextType.Privacy, Action = "push" });
            return 0;
        });

        var all = await _host.JsonAsync(Log + "LogList", ("Length", "50"));
        Assert.Equal(3, all.GetProperty("RecordsTotal").GetInt32());
        // Two of the three rows match ResultId 10; they are the two inserted Updated rows.
        var updated = await _host.JsonAsync(Log + "LogList", ("Length", "50"), ("ResultId", "10"));
        Assert.Equal(2, updated.GetProperty("RecordsTotal").GetInt32());
        // With ResultId -1 the result filter leaves all rows, so TextTypeId 20 alone narrows the
        // list to the single Terms row. That row is listed with its display name rather than its
        // number.
        var terms = await _host.JsonAsync(Log + "LogList", ("Length", "50"), ("ResultId", "-1"), ("TextTypeId", "20"));
        var row = Assert.Single(terms.GetProperty("Data").EnumerateArray());
        Assert.Equal("Terms and conditions", row.GetProperty("TextType").GetString());
        var second = Assert.Single((await _host.JsonAsync(Log + "LogList", ("Length", "50"), ("StoreId", "2"))).GetProperty("Data").EnumerateArray());
        // CreatedTo three days back must return the same row that the store filter found, which
        // the equal Ids confirm.
        Assert.Equal(second.GetProperty("Id").GetInt32(), Assert.Single((await _host.JsonAsync(Log + "LogList", ("Length", "50"),
            ("CreatedTo", today.AddDays(-3).ToString("yyyy-MM-dd")))).GetProperty("Data").EnumerateArray()).GetProperty("Id").GetInt32());
        //the day a search ends with counts in whole
        Assert.Equal(2, (await _host.JsonAsync(Log + "LogList", ("Length", "50"), ("CreatedFrom", today.ToString("yyyy-MM-dd")),
            ("CreatedTo", today.ToString("yyyy-MM-dd")))).GetProperty("RecordsTotal").GetInt32());

        var id = row.GetProperty("Id").GetInt32();
        // Assuming consecutive ids, id - 1 is the row logged for the posted request, and its view
        // page shows the response block.
        Assert.Contains("<pre id=\"response\">", await (await _host.Client().GetAsync(Log + "View/" + (id - 1))).Content.ReadAsStringAsync());
        await _host.Client().PostAsync(Log + "Delete/" + id, HostFactory.Form());
        Assert.Equal(2, (await _host.LogAsync()).Count);
        // DeleteSelected takes the ids as a form value. ClearAll after it leaves the log empty.
        await _host.JsonAsync(Log + "DeleteSelected", ("selectedIds", (id - 1).ToString()));
        Assert.Single(await _host.LogAsync());
        await _host.JsonAsync(Log + "ClearAll");
        Assert.Empty(await _host.LogAsync());
    }
}

/// <summary>A host of its own: its imports and restore stay out of the empty shop and the log of <see cref="AdminTests"/></summary>
public class ImportedTextsTests : IClassFixture<HostFactory>
{
    private const string Texts = "/Admin/AdminITRechtKanzleiLegalTexts/";
    private readonly HostFactory _host;

    public ImportedTextsTests(HostFactory host) => _host = host;

    [Fact]
    public async Task TheOverviewListsAnImportedTextAndARestoreBringsBackTheEarlierVersion()
    {
        // Two pushes for the same text type update one topic, so the overview keeps one row
        // carrying the latest title.
        await _host.ImportAsync(HostFactory.Push("agb", "AGB v1", "<p>AGB v1</p>"));
        await _host.ImportAsync(HostFactory.Push("agb", "AGB v2", "<p>AGB v2</p>"));

        var row = Assert.Single((await _host.JsonAsync(Texts + "DocumentList", ("Length", "10"))).GetProperty("Data").EnumerateArray());
        Assert.Equal("AGB v2", row.GetProperty("Title").GetString());
        // The page URL is the store address followed by the topic's SeName.
        Assert.Equal("http://localhost/conditions-of-use", row.GetProperty("PageUrl").GetString());

        var history = (await _host.JsonAsync(Texts + "HistoryList", ("TopicId", "1"), ("LanguageId", "1"), ("Length", "10"))).GetProperty("Data").EnumerateArray().ToList();
        // Each history row holds the title from before an import, newest first. Entry 0 is AGB v1,
        // which the second import replaced, and entry 1 is the built-in topic's title, which the
        // first import replaced.
        Assert.Equal(new[] { "AGB v1", "Conditions of use" }, history.Select(h => h.GetProperty("OldTitle").GetString()));
        var version = await (await _host.Client().GetAsync(Texts + "History/" + history[0].GetProperty("Id").GetInt32())).Content.ReadAsStringAsync();
        Assert.Contains("<p>AGB v1</p>", version);

        // returnLanguageId picks the language of the Search page the restore redirects back to.
        var restore = await _host.Client().PostAsync(Texts + "Restore/" + history[0].GetProperty("Id").GetInt32() + "?returnLanguageId=1", HostFactory.Form());
        Assert.Equal("/Admin/AdminITRechtKanzleiLegalTexts/Search?topicId=1&languageId=1", restore.Headers.Location!.OriginalString);
        var topic = await _host.InScope(sp => sp.GetRequiredService<ITopicService>().GetTopicByIdAsync(1));
        Assert.Equal(("AGB v1", "<p>AGB v1</p>"), (topic.Title, topic.Body));
        var log = (await _host.LogAsync()).Last();
        // A restore is logged as its own action with the Info result.
        Assert.Equal(("Restore", LegalTextLogResult.Info), (log.Action, log.Result));
    }
}

public class ConnectionTests : IClassFixture<ConnectionTests.KestrelHost>
{
    public class KestrelHost : HostFactory
    {
        public KestrelHost()
        {
            UseKestrel(0);
            StartServer();
        }
    }

    private readonly KestrelHost _host;

    public ConnectionTests(KestrelHost host) => _host = host;

    [Fact]
    public async Task TheConnectionTestReachesTheApiRouteOverALoopbackPortAndReportsItsAnswer()
    {
        var address = _host.ClientOptions.BaseAddress.ToString();
        await _host.InScope(async sp =>
        {
            // Points the store URL at this Kestrel host, so the connection test sends its request
            // back into the same server.
            var store = sp.GetRequiredService<IRepository<Store>>().Table.First();
            store.Url = address;
            var settingService = sp.GetRequiredService<Nop.Services.Configuration.ISettingService>();
            var settings = await _host.SettingsAsync();
            // Only RequireHttps is saved, because the loopback address is plain http.
            settings.RequireHttps = false;
            await settingService.SaveSettingAsync(settings, x => x.RequireHttps);
            return 0;
        });

        var response = await _host.CreateClient().PostAsync("/Admin/ITRechtKanzleiLegalTextsSettings/SendTest",
            HostFactory.Form(("testAction", "getversion"), ("typeId", "20"), ("languageId", "1")));
        var result = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        // The call counts as failed because the API answers with an error. The message and the raw
        // XML answer, which names the shop system, are both passed back to the page.
        Assert.False(result.GetProperty("success").GetBoolean());
        Assert.StartsWith("The shop answered with error 80:", result.GetProperty("message").GetString());
        Assert.Contains("<meta_shopsystem>nopCommerce</meta_shopsystem>", result.GetProperty("response").GetString());
        // The outgoing test call is logged under the action it sent.
        Assert.Equal("getversion", (await _host.LogAsync()).Last().Action);
    }
}
