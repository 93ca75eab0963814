using System.Security.Cryptography;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Core.Domain.Media;
using Nop.Core.Infrastructure;
using Nop.Services.Media;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

/// <summary>
/// Stores the PDFs of the legal texts as downloads, builds the PDF attachment of the order email
/// and writes the sample PDF of the connection test.
/// </summary>
public class LegalTextsPdfService
{
    #region Fields

    private readonly IDownloadService _downloadService;
    private readonly ILegalTextService _legalTextService;
    private readonly INopFileProvider _fileProvider;

    #endregion

    #region Ctor

    public LegalTextsPdfService(IDownloadService downloadService,
        ILegalTextService legalTextService,
        INopFileProvider fileProvider)
    {
        _downloadService = downloadService;
        _legalTextService = legalTextService;
        _fileProvider = fileProvider;
    }

    #endregion

    #region Methods

    /// <summary>Gets a stored PDF</summary>
    public virtual async Task<Download> GetDownloadAsync(int downloadId)
    {
        return downloadId > 0 ? await _downloadService.GetDownloadByIdAsync(downloadId) : null;
    }

    /// <summary>Deletes a stored PDF</summary>
    public virtual async Task DeleteDownloadAsync(int downloadId)
    {
        var download = await GetDownloadAsync(downloadId);
        if (download != null)
            await _downloadService.DeleteDownloadAsync(download);
    }

    /// <summary>Stores a PDF as a download named after the file name base</summary>
    public virtual async Task<Download> SavePdfAsync(byte[] pdf, string fileNameBase)
    {
        var download = new Download
        {
            DownloadGuid = Guid.NewGuid(),
            DownloadBinary = pdf,
            ContentType = "application/pdf",
            Filename = string.IsNullOrEmpty(fileNameBase) ? "legal-text" : fileNameBase,
            Extension = ".pdf",
            IsNew = true
        };
        await _downloadService.InsertDownloadAsync(download);

        return download;
    }

    /// <summary>A small valid PDF of one empty page that carries the title in its document information</summary>
    public virtual byte[] CreateSamplePdf(string title)
    {
        using var document = new PdfDocument();
        document.Info.Title = title ?? string.Empty;
        document.AddPage();
        using var output = new MemoryStream();
        document.Save(output, false);

        return output.ToArray();
    }

    /// <summary>
    /// Finds or builds the order email attachment of a store and language from the terms and withdrawal
    /// PDFs: one merged PDF when both exist, rebuilt only when its sources change.
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="languageId">Language identifier</param>
    /// <param name="forceRebuild">True: build the attachment again even when its sources did not change</param>
    /// <returns>The attachment (null without any PDF) and a message when something is left out</returns>
    public virtual async Task<(LegalTextEmailAttachment Attachment, string Message)> EnsureEmailAttachmentAsync(int storeId, int languageId, bool forceRebuild)
    {
        var sources = new List<(LegalText Text, Download Download)>();
        var missing = new List<string>();
        foreach (var type in new[] { LegalTextType.Terms, LegalTextType.Withdrawal })
        {
            var text = await _legalTextService.GetLegalTextAsync(storeId, type, languageId);
            var download = await GetDownloadAsync(text?.PdfDownloadId ?? 0);
            if (download?.DownloadBinary is { Length: > 0 })
                sources.Add((text, download));
            else
                missing.Add(ITRechtKanzleiLegalTextsDefaults.GetLtiTypeName(type));
        }

        var message = missing.Any() && sources.Any()
            ? $"No PDF of {string.Join(", ", missing)} for store {storeId} and language {languageId}: it is left out of the order email."
            : null;
        if (!sources.Any())
            return (null, $"No legal text PDF for store {storeId} and language {languageId}: the order email gets no attachment.");

        var sourceHash = Convert.ToHexString(MD5.HashData(sources.SelectMany(source => source.Download.DownloadBinary).ToArray())).ToLowerInvariant();
        var attachment = await _legalTextService.GetEmailAttachmentAsync(storeId, languageId) ?? new LegalTextEmailAttachment
        {
            StoreId = storeId,
            LanguageId = languageId
        };

        if (!forceRebuild && attachment.Id > 0 && attachment.SourceHash == sourceHash && (await GetDownloadAsync(attachment.DownloadId)) != null)
            return (attachment, message);

        //the previous merged PDF is replaced
        if (attachment.IsMerged)
            await DeleteDownloadAsync(attachment.DownloadId);

        attachment.IsMerged = sources.Count > 1;
        attachment.DownloadId = sources[0].Download.Id;
        if (attachment.IsMerged)
        {
            try
            {
                using var merged = new PdfDocument();
                foreach (var (_, download) in sources)
                {
                    using var stream = new MemoryStream(download.DownloadBinary);
                    using var part = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
                    foreach (var page in part.Pages)
                        merged.AddPage(page);
                }

                using var output = new MemoryStream();
                merged.Save(output, false);
                attachment.DownloadId = (await SavePdfAsync(output.ToArray(), string.Join("_", sources.Select(source => source.Download.Filename)))).Id;
            }
            catch (Exception exception)
            {
                attachment.IsMerged = false;
                message = $"The legal text PDFs cannot be merged, they are attached one by one: {exception.Message}";
            }
        }

        attachment.SourceHash = sourceHash;
        attachment.UpdatedOnUtc = DateTime.UtcNow;
        await _legalTextService.SaveEmailAttachmentAsync(attachment);

        return (attachment, message);
    }

    /// <summary>Writes a PDF for a queued email below the email attachment folder and returns its path</summary>
    public virtual async Task<string> WriteEmailFileAsync(int storeId, int languageId, byte[] pdf)
    {
        var folder = _fileProvider.MapPath(ITRechtKanzleiLegalTextsDefaults.EmailAttachmentFolder);
        _fileProvider.CreateDirectory(folder);
        var path = _fileProvider.Combine(folder, $"{storeId}_{languageId}_{Guid.NewGuid():N}.pdf");
        await _fileProvider.WriteAllBytesAsync(path, pdf);

        return path;
    }

    #endregion
}
