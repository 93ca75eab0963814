/*
 * Exercises the import service directly through HostFactory.ImportAsync, below the API and licence
 * checks, and reads back what it wrote: topics, localized values, history rows, the stored legal
 * text and its PDF download. The install defaults map terms to topic 1 and privacy to topic 2,
 * unless a test's configure callback changes a topic id. PDFs arrive inline with an MD5, or by URL
 * from a local HttpListener.
 */
using System.Net;
using System.Net.Sockets;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Topics;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Topics;
using Xunit;

namespace Plugin.Tests;

public class ImportTests : IClassFixture<HostFactory>
{
    private readonly HostFactory _host;

    public ImportTests(HostFactory host) => _host = host;

    private Task<Topic> TopicAsync(int id) => _host.InScope(sp => sp.GetRequiredService<ITopicService>().GetTopicByIdAsync(id));

    private Task<List<LegalTextHistory>> HistoryAsync() => _host.InScope(sp => Task.FromResult(sp.GetRequiredService<IRepository<LegalTextHistory>>().Table.ToList()));

    [Fact]
    public async Task APushWritesTheTopicItsHistoryTheLegalTextAndThePdfAndAnUnchangedPushWritesNothing()
    {
        var pdf = _host.SamplePdf("Privacy");
        var result = await _host.ImportAsync(HostFactory.Push("datenschutz", "Datenschutz", "<p>Privacy v1</p>", pdf: pdf));

        Assert.True(result.Changed);
        Assert.Equal(LegalTextLogResult.Updated, result.Result);
        Assert.Equal("http://localhost/privacy-notice", result.TargetUrl);
        var topic = await TopicAsync(2);
        Assert.Equal(("Datenschutz", "<p>Privacy v1</p>"), (topic.Title, topic.Body));
        // One history row keeps the topic's previous title and body; LanguageId 0 marks the
        // topic's own fields rather than a localized value.
        var history = Assert.Single(await HistoryAsync(), h => h.TopicId == 2);
        Assert.Equal(("Privacy notice", "<p>Privacy notice of the shop.</p>", 0), (history.OldTitle, history.OldBody, history.LanguageId));
        Assert.Equal(new[] { history.Id }, result.HistoryIds);

        // The text is stored for store 1, type Privacy, language 1, with the hash of the pushed
        // HTML, and its PDF is kept as a download holding the same bytes.
        var text = await _host.InScope(sp => sp.GetRequiredService<ILegalTextService>().GetLegalTextAsync(1, LegalTextType.Privacy, 1));
        Assert.Equal(ITRechtKanzleiLegalTextsDefaultsHash("<p>Privacy v1</p>"), text.HtmlHash);
        var download = await _host.InScope(sp => sp.GetRequiredService<LegalTextsPdfService>().GetDownloadAsync(text.PdfDownloadId));
        Assert.Equal(pdf, download.DownloadBinary);
        // The file name is the suggested base name, here the title, plus .pdf.
        Assert.Equal("Datenschutz.pdf", text.PdfFileName);

        // Pushing the same HTML and PDF again changes nothing and adds no history row.
        var again = await _host.ImportAsync(HostFactory.Push("datenschutz", "Datenschutz", "<p>Privacy v1</p>", pdf: pdf));
        Assert.False(again.Changed);
        Assert.Single(await HistoryAsync(), h => h.TopicId == 2);
    }

    private static string ITRechtKanzleiLegalTextsDefaultsHash(string html) =>
        MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.ITRechtKanzleiLegalTextsDefaults.GetHtmlHash(html);

    [Fact]
    public async Task AnotherLanguageWritesTheLocalizedValuesAndADryRunWritesNothing()
    {
        var dryRun = await _host.ImportAsync(HostFactory.Push("agb", "AGB", "<p>AGB de</p>", "de"), 2, dryRun: true);
        Assert.Equal(LegalTextLogResult.DryRun, dryRun.Result);
        Assert.Empty(await _host.InScope(sp => Task.FromResult(sp.GetRequiredService<IRepository<LegalText>>().Table.Where(t => t.LanguageId == 2).ToList())));

        var title = (await TopicAsync(1)).Title;
        var result = await _host.ImportAsync(HostFactory.Push("agb", "AGB", "<p>AGB de</p>", "de"), 2);
        Assert.True(result.Changed);
        // For language 2 the topic's own title is left alone, and the body goes into the localized
        // value for language 2 and topic 1.
        Assert.Equal(title, (await TopicAsync(1)).Title);
        var body = await _host.InScope(sp => sp.GetRequiredService<ILocalizedEntityService>().GetLocalizedValueAsync(2, 1, nameof(Topic), nameof(Topic.Body)));
        Assert.Equal("<p>AGB de</p>", body);
        var history = (await HistoryAsync()).Last();
        // No localized body existed before, so the history row records an empty old body.
        Assert.Equal((2, string.Empty), (history.LanguageId, history.OldBody));
    }

    [Fact]
    public async Task TopicZeroCreatesATopicAndMinusOneRefusesTheImport()
    {
        // Topic id 0 makes the import create a topic with system name Imprint and save the new id
        // back into the settings.
        var created = await _host.ImportAsync(HostFactory.Push("impressum", "Impressum", "<p>Imprint</p>"), configure: s => s.ImprintTopicId = 0);
        Assert.True(created.TopicCreated);
        var topic = await TopicAsync(created.TopicId);
        Assert.Equal(("Imprint", "<p>Imprint</p>"), (topic.SystemName, topic.Body));
        Assert.Equal(created.TopicId, (await _host.SettingsAsync()).ImprintTopicId);

        // Topic id -1 switches off import for this type, and the push is refused.
        var refused = await Assert.ThrowsAsync<LtiException>(() => _host.ImportAsync(HostFactory.Push("widerruf", "Widerruf"), configure: s => s.WithdrawalTopicId = -1));
        Assert.Equal(LtiMessages.ImportSwitchedOff, refused.Message);
    }

    [Fact]
    public async Task APdfIsRefusedForABadMd5AHostNotAllowedOrPlainHttp()
    {
        var push = HostFactory.Push(pdf: _host.SamplePdf("AGB"));
        // A hash that does not match the PDF's bytes.
        push.PdfMd5Hash = new string('0', 32);
        Assert.Equal(LtiErrorCode.FailedDocumentPdfMd5Check, (await Assert.ThrowsAsync<LtiException>(() => _host.ImportAsync(push))).ErrorCode);

        push = HostFactory.Push();
        push.PdfUrl = "https://elsewhere.example/agb.pdf";
        // The URL's host does not match the wildcard pattern; the message names the host and the
        // allowed list.
        var host = await Assert.ThrowsAsync<LtiException>(() => _host.ImportAsync(push, configure: s => s.AllowedPdfHosts = "*.itrecht-kanzlei.de"));
        Assert.Equal(string.Format(LtiMessages.PdfHostNotAllowed, "elsewhere.example", "*.itrecht-kanzlei.de"), host.Message);

        // The host now matches the pattern, so the refusal comes from plain HTTP while HTTPS is
        // still required.
        push.PdfUrl = "http://www.itrecht-kanzlei.de/agb.pdf";
        var http = await Assert.ThrowsAsync<LtiException>(() => _host.ImportAsync(push, configure: s => s.AllowedPdfHosts = "*.itrecht-kanzlei.de"));
        Assert.Equal(LtiMessages.PdfUrlInvalid, http.Message);
    }

    [Fact]
    public async Task APdfUrlIsDownloadedFollowingACheckedRedirect()
    {
        var pdf = _host.SamplePdf("Widerruf");
        using var listener = new HttpListener();
        // Listening on port 0 lets the system pick a free port, which is read here and then handed
        // to HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var serving = Task.Run(async () =>
        {
            // Serves exactly two requests: the redirect from /old.pdf, then the PDF bytes.
            for (var i = 0; i < 2; i++)
            {
                var context = await listener.GetContextAsync();
                if (context.Request.Url!.AbsolutePath == "/old.pdf")
                    context.Response.Redirect($"http://127.0.0.1:{port}/widerruf.pdf");
                else
                    await context.Response.OutputStream.WriteAsync(pdf);
                context.Response.Close();
            }
        });

        var push = HostFactory.Push("widerruf", "Widerruf", "<p>Widerruf</p>");
        push.PdfLocalizedFilenameBaseSuggestion = "Widerruf";
        push.PdfUrl = $"http://127.0.0.1:{port}/old.pdf";
        // Plain HTTP is allowed and the loopback host is the only allowed PDF host, which the
        // redirect target also uses; withdrawal texts map to topic 1.
        var result = await _host.ImportAsync(push, configure: s => { s.RequireHttps = false; s.AllowedPdfHosts = "127.0.0.1"; s.WithdrawalTopicId = 1; });
        await serving;

        Assert.True(result.Changed);
        var text = await _host.InScope(sp => sp.GetRequiredService<ILegalTextService>().GetLegalTextAsync(1, LegalTextType.Withdrawal, 1));
        Assert.Equal(pdf.Length, text.PdfSize);
        // The recorded source URL is the pushed one, not the redirect target.
        Assert.Equal(push.PdfUrl, text.PdfSourceUrl);
    }
}
