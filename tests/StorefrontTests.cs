/*
 * Tests what the legal-texts plugin does on the storefront through a shared host fixture: it
 * imports pushed legal texts, then checks which PDF a queued order email gets, what pages and
 * emails show while the licence check is refused, and which tokens the admin template editor
 * lists. Email helpers run inside one service scope, so the context they set is the one the email
 * insert sees.
 */
using System.Net;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Messages;
using Nop.Services.Messages;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Plugin.Tests;

public class StorefrontTests : IClassFixture<HostFactory>
{
    private readonly HostFactory _host;

    public StorefrontTests(HostFactory host) => _host = host;

    /// <summary>Queues an email after setting the email context as the token handler would</summary>
    private Task<(QueuedEmail Email, byte[] Attachment)> QueueEmailAsync(int languageId, TimeSpan pendingFor) => _host.InScope(async sp =>
    {
        // The context is filled before the insert, and PendingSinceUtc is backdated by pendingFor,
        // which is how the last check in the first test lands outside the window.
        var context = sp.GetRequiredService<LegalTextsEmailContext>();
        (context.StoreId, context.LanguageId, context.Pending, context.PendingSinceUtc) = (1, languageId, true, DateTime.UtcNow - pendingFor);
        var email = new QueuedEmail { Subject = "Order completed", Body = "Thanks" };
        await sp.GetRequiredService<IQueuedEmailService>().InsertQueuedEmailAsync(email);
        var download = await sp.GetRequiredService<LegalTextsPdfService>().GetDownloadAsync(email.AttachedDownloadId);
        // With nothing attached, AttachedDownloadId stays 0 and the lookup gives null, so
        // Attachment can be null.
        return (email, download?.DownloadBinary);
    });

    /// <summary>
    /// Import mode only reads the document, and the page count tells a merged PDF from a single
    /// one.
    /// </summary>
    private static int Pages(byte[] pdf) => PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).PageCount;

    [Fact]
    public async Task TheOrderEmailGetsTheMergedPdfOrTheOnlyOneAndNothingOutsideTheWindow()
    {
        await _host.ImportAsync(HostFactory.Push("agb", "AGB", pdf: _host.SamplePdf("AGB")));
        await _host.ImportAsync(HostFactory.Push("widerruf", "Widerruf", "<p>Widerruf</p>", pdf: _host.SamplePdf("Widerruf")), configure: s => s.WithdrawalTopicId = 0);
        var termsDe = _host.SamplePdf("AGB de");
        // The terms-only import for language 2 lets that language resolve to a single text.
        await _host.ImportAsync(HostFactory.Push("agb", "AGB de", "<p>AGB de</p>", "de", termsDe), 2);

        var (merged, mergedPdf) = await QueueEmailAsync(1, TimeSpan.Zero);
        // Language 1 has terms and withdrawal, so the attachment is their merge, two pages.
        Assert.Equal(2, Pages(mergedPdf));
        var attachment = await _host.InScope(sp => sp.GetRequiredService<ILegalTextService>().GetEmailAttachmentAsync(1, 1));
        Assert.True(attachment.IsMerged);
        Assert.Equal(attachment.DownloadId, merged.AttachedDownloadId);

        var (_, termsOnly) = await QueueEmailAsync(2, TimeSpan.Zero);
        // A single text is attached unchanged, byte for byte.
        Assert.Equal(termsDe, termsOnly);

        var (late, _) = await QueueEmailAsync(1, TimeSpan.FromMinutes(1));
        // Pending one minute falls outside the window, so no download is attached.
        Assert.Equal(0, late.AttachedDownloadId);
    }

    [Fact]
    public async Task WhileTheLicenceServerRefusesThereIsNoPdfLinkNoPdfAndNoToken()
    {
        await _host.ImportAsync(HostFactory.Push("datenschutz", "Datenschutz", "<p>Privacy</p>", pdf: _host.SamplePdf("Privacy")));
        var client = _host.Client(false);

        var page = await (await client.GetAsync("/privacy-notice")).Content.ReadAsStringAsync();
        Assert.DoesNotContain("legal-text-pdf", page);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(ITRechtKanzleiLegalTextsDefaults.LegalPageUrl("Datenschutz", "en"))).StatusCode);

        var order = await client.PostAsync("/Admin/CompleteOrder", HostFactory.Form());
        var email = await (await client.GetAsync(order.Headers.Location)).Content.ReadAsStringAsync();
        Assert.Contains(ITRechtKanzleiLegalTextsDefaults.TermsHtmlToken, email);
        // The raw token stays in the mail and the attachment list is empty.
        Assert.Contains("<ul id=\"attachments\"></ul>", email);
    }

    [Fact]
    public async Task TheTemplateEditorListsTheSevenTokens()
    {
        var admin = await (await _host.Client().GetAsync("/Admin")).Content.ReadAsStringAsync();
        // Every topic but imprint has both an Html and a PdfUrl token, in this order.
        Assert.Contains("<p id=\"tokens\">%LegalTexts.TermsHtml%, %LegalTexts.TermsPdfUrl%, %LegalTexts.WithdrawalHtml%, %LegalTexts.WithdrawalPdfUrl%, "
            + "%LegalTexts.PrivacyHtml%, %LegalTexts.PrivacyPdfUrl%, %LegalTexts.ImprintHtml%</p>", admin);
    }
}
