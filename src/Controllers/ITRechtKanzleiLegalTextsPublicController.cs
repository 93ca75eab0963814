/*
 * Serves a stored legal-text PDF for the current store to public visitors. Pdf runs its checks in
 * this order: the plugin is enabled in this store's settings, the type string maps to a known text
 * type, and the language code matches a store language. It then needs a legal text with a positive
 * PdfDownloadId, a license check that returns no message, and a download that holds bytes. A
 * failure at any of these steps returns a plain 404. On success the bytes are sent as
 * application/pdf for inline display.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Nop.Core;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;

public partial class ITRechtKanzleiLegalTextsPublicController : Controller
{
    #region Fields

    private readonly ILegalTextImportService _importService;
    private readonly ILegalTextService _legalTextService;
    private readonly ILegalTextsApiService _apiService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly LegalTextsPdfService _pdfService;

    #endregion

    #region Ctor

    public ITRechtKanzleiLegalTextsPublicController(
        ILegalTextImportService importService,
        ILegalTextService legalTextService,
        ILegalTextsApiService apiService,
        ISettingService settingService,
        IStoreContext storeContext,
        LegalTextsPdfService pdfService)
    {
        _importService = importService;
        _legalTextService = legalTextService;
        _apiService = apiService;
        _settingService = settingService;
        _storeContext = storeContext;
        _pdfService = pdfService;
    }

    #endregion

    #region Public methods

    [HttpGet]
    public virtual async Task<IActionResult> Pdf(string type, string languageCode)
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        // Settings are loaded with the store id, so whether the plugin is enabled is decided per
        // store.
        var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(store.Id);
        if (!settings.Enabled)
            return NotFound();

        var textType = ITRechtKanzleiLegalTextsDefaults.GetTextType(type);
        if (textType == null)
            return NotFound();

        var language = await _importService.MatchLanguageAsync(languageCode, store.Id);
        if (language == null)
            return NotFound();

        var legalText = await _legalTextService.GetLegalTextAsync(store.Id, textType.Value, language.Id);
        // A PdfDownloadId of zero or below means that no PDF is attached to the text.
        if (legalText == null || legalText.PdfDownloadId <= 0)
            return NotFound();

        var message = await _apiService.CheckLicenseAsync();
        // A license problem is reported to the visitor only as a 404, and the message itself is
        // not returned.
        if (!string.IsNullOrEmpty(message))
            return NotFound();

        var download = await _pdfService.GetDownloadAsync(legalText.PdfDownloadId);
        
        // A missing download record, null bytes or a zero-length array all lead to 404, so an
        // empty file is never sent.
        if (download?.DownloadBinary == null || download.DownloadBinary.Length == 0)
            return NotFound();

        // Inline lets the browser show the PDF instead of saving it, and the filename is Filename
        // and Extension joined with no separator between them.
        var contentDisposition = new ContentDispositionHeaderValue("inline");
        contentDisposition.SetHttpFileName(download.Filename + download.Extension);

        Response.Headers[HeaderNames.ContentDisposition] = contentDisposition.ToString();
        
        // nosniff keeps browsers from treating the content as any type other than the declared
        // application/pdf.
        Response.Headers[HeaderNames.XContentTypeOptions] = "nosniff";

        return File(download.DownloadBinary, "application/pdf");
    }

    #endregion
}
