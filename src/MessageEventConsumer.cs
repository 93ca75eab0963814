/*
 * Fills the plugin's legal text tokens into outgoing message templates and, for the order
 * completed customer email, attaches the published terms and withdrawal PDFs to the queued email.
 * The order tokens handler stores the order in the shared LegalTextsEmailContext. The message
 * tokens handler reads that order to pick store and language, adds the tokens and, when
 * attachments are enabled, marks the context as pending with store, language and time. The queued
 * email insert handler then consumes that mark once, within a time window, and writes the
 * attachment into the email. The flow therefore needs the order event before the message event,
 * and the email insert after both.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Events;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

/// <summary>
/// Event consumers for the message templates: token mapping and the order email attachment
/// </summary>
public class MessageEventConsumer :
    IConsumer<EntityTokensAddedEvent<Order>>,
    IConsumer<MessageTokensAddedEvent>,
    IConsumer<AdditionalTokensAddedEvent>,
    IConsumer<EntityInsertedEvent<QueuedEmail>>
{
    private readonly ILanguageService _languageService;
    private readonly ILegalTextImportService _importService;
    private readonly ILegalTextService _legalTextService;
    private readonly ILegalTextsApiService _apiService;
    private readonly ILogger _logger;
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IStoreService _storeService;
    private readonly IWorkContext _workContext;
    /// <summary>
    /// State passed between the handlers: the order from the order tokens event, plus the pending
    /// flag, its time, store and language for the attachment.
    /// </summary>
    private readonly LegalTextsEmailContext _emailContext;
    private readonly LegalTextsPdfService _pdfService;

    public MessageEventConsumer(
        ILanguageService languageService,
        ILegalTextImportService importService,
        ILegalTextService legalTextService,
        ILegalTextsApiService apiService,
        ILogger logger,
        IQueuedEmailService queuedEmailService,
        ISettingService settingService,
        IStoreContext storeContext,
        IStoreService storeService,
        IWorkContext workContext,
        LegalTextsEmailContext emailContext,
        LegalTextsPdfService pdfService)
    {
        _languageService = languageService;
        _importService = importService;
        _legalTextService = legalTextService;
        _apiService = apiService;
        _logger = logger;
        _queuedEmailService = queuedEmailService;
        _settingService = settingService;
        _storeContext = storeContext;
        _storeService = storeService;
        _workContext = workContext;
        _emailContext = emailContext;
        _pdfService = pdfService;
    }

    #region Token mapping

    /// <inheritdoc />
    public Task HandleEventAsync(EntityTokensAddedEvent<Order> eventMessage)
    {
        // The order is what picks the store and the language
        if (eventMessage?.Entity != null)
            _emailContext.Order = eventMessage.Entity;

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task HandleEventAsync(MessageTokensAddedEvent eventMessage)
    {
        try
        {
            // Without a token list or a template there is nothing to fill.
            if (eventMessage?.Tokens == null || eventMessage.Message == null)
                return;

            var order = _emailContext.Order;
            // The order's store is used when an order was recorded; when there is no order or that
            // lookup yields null, the current store is the fallback.
            var store = (order != null ? await _storeService.GetStoreByIdAsync(order.StoreId) : null)
                ?? await _storeContext.GetCurrentStoreAsync();

            // Settings are loaded per store, so Enabled and AttachPdfToOrderEmail can differ
            // between stores.
            var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(store.Id);
            if (!settings.Enabled)
                return;

            //never inject anything when the licence check fails
            if (!string.IsNullOrEmpty(await _apiService.CheckLicenseAsync()))
                return;

            // The language follows the same pattern: the order's customer language, else the
            // working language of the current request.
            var language = order != null ? await _languageService.GetLanguageByIdAsync(order.CustomerLanguageId) : null;
            language ??= await _workContext.GetWorkingLanguageAsync();

            // The store's primary language is the fallback for any type that has no text in the
            // order language.
            var primaryLanguage = await _importService.GetPrimaryLanguageAsync(store);

            //the resolved text per type (order language first, the primary language as the fallback)
            var texts = new Dictionary<LegalTextType, (LegalText Text, Language Language)>();
            // Only these four types are resolved, and each entry keeps the language the text was
            // found in, because the URL and the attachment need that language. Example: order in
            // English, terms only in German as primary language, so Terms maps to (German text,
            // German).
            foreach (var type in new[] { LegalTextType.Terms, LegalTextType.Withdrawal, LegalTextType.Privacy, LegalTextType.Imprint })
            {
                var text = await _legalTextService.GetLegalTextAsync(store.Id, type, language.Id);
                var usedLanguage = language;
                // The second lookup runs only when the primary language differs from the order
                // language; if both miss, the entry holds a null text with the order language.
                if (text == null && primaryLanguage != null && primaryLanguage.Id != language.Id)
                {
                    text = await _legalTextService.GetLegalTextAsync(store.Id, type, primaryLanguage.Id);
                    usedLanguage = primaryLanguage;
                }

                texts[type] = (text, usedLanguage);
            }

            //the HTML tokens
            eventMessage.Tokens.Add(new Token(ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.TermsHtmlToken), HtmlOf(LegalTextType.Terms, texts), true));
            eventMessage.Tokens.Add(new Token(ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.WithdrawalHtmlToken), HtmlOf(LegalTextType.Withdrawal, texts), true));
            eventMessage.Tokens.Add(new Token(ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.PrivacyHtmlToken), HtmlOf(LegalTextType.Privacy, texts), true));
            eventMessage.Tokens.Add(new Token(ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.ImprintHtmlToken), HtmlOf(LegalTextType.Imprint, texts), true));

            //the legal page URL tokens (empty when no PDF is published)
            eventMessage.Tokens.Add(new Token(ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.TermsPdfUrlToken), UrlOf(store, texts[LegalTextType.Terms].Text, texts[LegalTextType.Terms].Language)));
            // URL tokens exist for terms, withdrawal and privacy only; imprint gets just its HTML
            // token.
            eventMessage.Tokens.Add(new Token(ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.WithdrawalPdfUrlToken), UrlOf(store, texts[LegalTextType.Withdrawal].Text, texts[LegalTextType.Withdrawal].Language)));
            eventMessage.Tokens.Add(new Token(ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.PrivacyPdfUrlToken), UrlOf(store, texts[LegalTextType.Privacy].Text, texts[LegalTextType.Privacy].Language)));

            //register the order email for the PDF attachment (only when enabled, only the order completed email)
            if (eventMessage.Message.Name == MessageTemplateSystemNames.OrderCompletedCustomerNotification &&
                settings.AttachPdfToOrderEmail && order != null)
            {
                var terms = texts[LegalTextType.Terms];
                var withdrawal = texts[LegalTextType.Withdrawal];
                // Terms' language wins if terms has a PDF, else withdrawal's, else none. Example:
                // terms without PDF, withdrawal with a PDF in the fallback language gives the
                // fallback language.
                var attachmentLanguage = terms.Text?.PdfDownloadId > 0 ? terms.Language
                    : withdrawal.Text?.PdfDownloadId > 0 ? withdrawal.Language
                    : null;

                // Neither text has a published PDF, so the email is not marked and no attachment
                // is tried.
                if (attachmentLanguage == null)
                    return;

                // These four values are all the queued email handler reads; the time limits how
                // long the mark stays valid.
                _emailContext.Pending = true;
                _emailContext.PendingSinceUtc = DateTime.UtcNow;
                _emailContext.StoreId = store.Id;
                _emailContext.LanguageId = attachmentLanguage.Id;
            }
        }
        catch (Exception ex)
        {
            await LogAsync("Message token mapping failed.", ex);
        }
    }

    /// <summary>
    /// The HTML inserted for one legal type (empty when nothing is published)
    /// </summary>
    private static string HtmlOf(LegalTextType type, Dictionary<LegalTextType, (LegalText Text, Language Language)> texts)
    {
        // A missing text and a null Html both give an empty token value.
        return texts[type].Text?.Html ?? string.Empty;
    }

    /// <summary>
    /// The absolute legal page URL for one legal type (empty without a published PDF)
    /// </summary>
    private static string UrlOf(Store store, LegalText text, Language language)
    {
        // A trailing slash on store.Url is trimmed before the page path is appended, and a null
        // store Url yields just the path; without a PDF no URL is produced.
        if (text == null || text.PdfDownloadId <= 0 || language == null)
            return string.Empty;

        return $"{(store.Url ?? string.Empty).TrimEnd('/')}{ITRechtKanzleiLegalTextsDefaults.LegalPageUrl(ITRechtKanzleiLegalTextsDefaults.GetLtiTypeName(text.TextType), language.UniqueSeoCode)}";
    }

    #endregion

    #region Additional tokens

    /// <inheritdoc />
    public Task HandleEventAsync(AdditionalTokensAddedEvent eventMessage)
    {
        // Lists the same seven keys the message tokens handler adds, so both lists have to change
        // together.
        eventMessage?.AddTokens(
            ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.TermsHtmlToken),
            ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.TermsPdfUrlToken),
            ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.WithdrawalHtmlToken),
            ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.WithdrawalPdfUrlToken),
            ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.PrivacyHtmlToken),
            ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.PrivacyPdfUrlToken),
            ITRechtKanzleiLegalTextsDefaults.TokenKey(ITRechtKanzleiLegalTextsDefaults.ImprintHtmlToken));

        return Task.CompletedTask;
    }

    #endregion

    #region Order email attachment

    /// <inheritdoc />
    public async Task HandleEventAsync(EntityInsertedEvent<QueuedEmail> eventMessage)
    {
        //only the email the order pipeline just queued, and only within the correlation window
        if (!_emailContext.Pending)
            return;

        // The flag is cleared before the window check and before the try, so one mark is consumed
        // by the first queued email inserted after it, even when that attempt is expired or fails.
        _emailContext.Pending = false;
        // If more time than EmailCorrelationWindow has passed since the mark, the email is left
        // unchanged.
        if (DateTime.UtcNow - _emailContext.PendingSinceUtc > ITRechtKanzleiLegalTextsDefaults.EmailCorrelationWindow)
            return;

        try
        {
            var email = eventMessage?.Entity;
            if (email == null)
                return;

            // Store and language come from the mark, not from the email itself.
            var storeId = _emailContext.StoreId;
            var languageId = _emailContext.LanguageId;

            // The returned message is logged even when an attachment is returned as well.
            var (attachment, message) = await _pdfService.EnsureEmailAttachmentAsync(storeId, languageId, false);
            if (!string.IsNullOrEmpty(message))
                await LogAsync(message);

            if (attachment == null)
                return;

            //both download ids the attachment consists of (one combined PDF or terms and withdrawal separately)
            var parts = new List<(int DownloadId, string Name)>();
            // A merged attachment with a valid id gives one part with a null name; otherwise terms
            // and withdrawal are looked up again and each one with a PDF becomes a named part, so
            // there can be zero, one or two parts.
            if (attachment.IsMerged && attachment.DownloadId > 0)
            {
                parts.Add((attachment.DownloadId, null));
            }
            else
            {
                foreach (var type in new[] { LegalTextType.Terms, LegalTextType.Withdrawal })
                {
                    var entity = await _legalTextService.GetLegalTextAsync(storeId, type, languageId);
                    if (entity?.PdfDownloadId > 0)
                        parts.Add((entity.PdfDownloadId, ITRechtKanzleiLegalTextsDefaults.GetLtiTypeName(type)));
                }
            }

            var changed = false;
            var leftOut = new List<string>();
            foreach (var (downloadId, name) in parts)
            {
                // The first part fills AttachedDownloadId if the email has none; the next goes
                // into the file slot as a written file; any part beyond both slots is recorded as
                // left out.
                if (email.AttachedDownloadId == 0)
                {
                    email.AttachedDownloadId = downloadId;
                    changed = true;
                    continue;
                }

                //the email already carries an attachment: add the second one as a temporary file
                if (string.IsNullOrEmpty(email.AttachmentFilePath))
                {
                    var download = await _pdfService.GetDownloadAsync(downloadId);
                    // A download without bytes is skipped silently and not counted as left out.
                    if (download?.DownloadBinary is { Length: > 0 })
                    {
                        email.AttachmentFilePath = await _pdfService.WriteEmailFileAsync(storeId, languageId, download.DownloadBinary);
                        email.AttachmentFileName = download.Filename + download.Extension;
                        changed = true;
                    }
                }
                else
                {
                    // Only the merged PDF has a null name, and it is logged as "AGB".
                    leftOut.Add(name ?? "AGB");
                }
            }

            // The email is saved only when one of the two slots was filled.
            if (changed)
                await _queuedEmailService.UpdateQueuedEmailAsync(email);

            if (leftOut.Any())
                await LogAsync($"Only one email attachment is supported. Left out: {string.Join(", ", leftOut)} for queued email {email.Id}.");
        }
        catch (Exception ex)
        {
            await LogAsync("Attaching the legal text PDF failed.", ex);
        }
    }

    #endregion

    #region Utility

    /// <summary>
    /// Writes a warning log entry. A broken logging service must never disturb the request flows
    /// </summary>
    private async Task LogAsync(string message, Exception exception = null)
    {
        // The empty catch swallows any logging failure, so the handlers' own catch blocks can call
        // this without throwing again.
        try
        {
            await _logger.WarningAsync($"{PluginLog.SystemName}: {message}", exception);
        }
        catch
        {
        }
    }

    #endregion
}
