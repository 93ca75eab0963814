/*
 * Checks the plugin's admin pages while the licence server refuses both the trial extension and
 * the licence check: the status shown after each refusal, the system warning on the admin start
 * page, and the debug log file. Admin actions answer with redirects, which FollowAsync follows by
 * hand.
 */
using System.Net;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using Xunit;

namespace Plugin.Tests;

public class LicenceTests : IClassFixture<HostFactory>
{
    private const string Settings = "/Admin/ITRechtKanzleiLegalTextsSettings/";
    private readonly HostFactory _host;

    public LicenceTests(HostFactory host) => _host = host;

    /// <summary>
    /// The client does not follow redirects, so the Location is fetched here with the cookies the
    /// redirect set, keeping only each cookie's name and value.
    /// </summary>
    private async Task<string> FollowAsync(HttpResponseMessage response, HttpClient client)
    {
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        var cookies = response.Headers.TryGetValues("Set-Cookie", out var values) ? string.Join("; ", values.Select(v => v.Split(';')[0])) : string.Empty;
        var request = new HttpRequestMessage(HttpMethod.Get, response.Headers.Location);
        request.Headers.Add("Cookie", cookies);
        return await (await client.SendAsync(request)).Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task ExtendTrialAndASavedSerialNumberShowTheRefusal()
    {
        var client = _host.Client();
        var trial = await FollowAsync(await client.PostAsync(Settings + "ExtendTrial", HostFactory.Form()), client);
        Assert.Contains("The licence server refused the trial extension", trial);
        Assert.Contains("<td id=\"license-status\">TrialExpired</td>", trial);

        // The form carries the whole configuration along with the serial number, whose licence
        // check is refused and leaves the status Expired.
        var saved = await FollowAsync(await client.PostAsync(Settings + "Configure", HostFactory.Form(("Enabled", "true"), ("SerialNumber", "SN-1234"),
            ("TermsTopicId", "1"), ("PrivacyTopicId", "2"), ("HistoryVersionsToKeep", "10"), ("LogRetentionDays", "365"), ("RequireHttps", "true"))), client);
        Assert.Contains("<td id=\"license-status\">Expired</td>", saved);
        Assert.Contains("The licence server refused the licence check", saved);
    }

    [Fact]
    public async Task TheSystemWarningsCarryTheLicenceMessage()
    {
        var admin = await (await _host.Client().GetAsync("/Admin")).Content.ReadAsStringAsync();
        Assert.Contains($"{PluginLog.SystemName}: {LtiMessages.LicenceExpired}", admin);
    }

    [Fact]
    public async Task ThePluginLogFileIsWrittenInDebugModeDownloadedAndCleared()
    {
        var client = _host.Client();
        // Clearing first keeps earlier entries from deciding the result; showDebugInfo turns on
        // writing to the log file.
        await client.PostAsync(Settings + "ClearLogFile", HostFactory.Form());
        await client.PostAsync(Settings + "Configure", HostFactory.Form(("Enabled", "true"), ("showDebugInfo", "true"),
            ("TermsTopicId", "1"), ("PrivacyTopicId", "2"), ("HistoryVersionsToKeep", "10"), ("LogRetentionDays", "365"), ("RequireHttps", "true")));
        await _host.PostAsync("<request/>");

        var file = await client.GetAsync(Settings + "GetLogFile");
        Assert.Equal("text/plain", file.Content.Headers.ContentType?.MediaType);
        Assert.Contains(LtiMessages.ParsingError, await file.Content.ReadAsStringAsync());

        await client.PostAsync(Settings + "ClearLogFile", HostFactory.Form());
        // With the file cleared there is nothing to download, and the action redirects.
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync(Settings + "GetLogFile")).StatusCode);
    }
}
