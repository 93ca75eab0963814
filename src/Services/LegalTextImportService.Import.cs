/*
 * Imports one pushed legal text into a shop topic. The PDF, if the push has one, is decoded from
 * base64 or downloaded from a checked URL, then validated for size, the PDF signature and an
 * optional MD5 before anything is written. ImportAsync maps the text type to a configured topic,
 * lets only one writer in at a time through ImportLock, and uses hashes to decide whether anything
 * changed. It then saves the previous title and body as history, writes the new text, replaces the
 * stored PDF and inserts or updates the legal-text record. Problems surface as LtiException with a
 * protocol error code, and a dry run stops before the first write.
 */
using System.Security.Cryptography;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services
{
    public partial class LegalTextImportService
    {
        #region Hilfsmethoden

        /// <summary>
        /// Prüft, ob ein PDF-Host in der Liste der erlaubten Hosts steht; ein Eintrag "*.domain" erlaubt
        /// die Domain und jede ihrer Subdomains.
        /// </summary>
        /// <param name="host">Der Host der PDF-URL.</param>
        /// <param name="allowedHosts">Die erlaubten Hosts aus den Settings.</param>
        /// <returns>True=Host erlaubt.</returns>
        private static bool IsPdfHostAllowed(string host, string allowedHosts)
        {
            // Entries may be separated by commas, semicolons, spaces or line breaks; a null or
            // empty setting allows no host. An entry "*.d" matches the host d itself through
            // entry[2..] and any host ending in ".d" through entry[1..], but not a host that
            // merely ends in "d" without the dot. Other entries must equal the whole host,
            // ignoring case.
            return (allowedHosts ?? string.Empty)
                .Split(new[] { ',', ';', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Trim().ToLowerInvariant())
                .Any(entry => entry.StartsWith("*.", StringComparison.Ordinal)
                    ? host == entry[2..] || host.EndsWith(entry[1..], StringComparison.OrdinalIgnoreCase)
                    : string.Equals(host, entry, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Prüft eine PDF-URL gegen die Settings (HTTPS, erlaubte Hosts).
        /// </summary>
        /// <param name="url">Die URL.</param>
        /// <param name="settings">Die Plugin-Settings.</param>
        private static void CheckPdfUrl(string url, ITRechtKanzleiLegalTextsSettings settings)
        {
            // Only absolute URLs pass. https always passes, http passes only when RequireHttps is
            // off, and every other scheme is refused.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                || (uri.Scheme != Uri.UriSchemeHttps && (settings.RequireHttps || uri.Scheme != Uri.UriSchemeHttp)))
            {
                throw new LtiException(LtiErrorCode.InvalidDocumentPdf, LtiMessages.PdfUrlInvalid);
            }

            // The host check comes after the scheme check, and the error names both the host and
            // the configured list.
            if (!IsPdfHostAllowed(uri.Host, settings.AllowedPdfHosts))
            {
                throw new LtiException(LtiErrorCode.InvalidDocumentPdf,
                    string.Format(LtiMessages.PdfHostNotAllowed, uri.Host, settings.AllowedPdfHosts));
            }
        }

        /// <summary>
        /// Lädt das PDF einer URL; jede Weiterleitung wird erneut geprüft, Fehler werden wiederholt.
        /// </summary>
        /// <param name="url">Die PDF-URL.</param>
        /// <param name="settings">Die Plugin-Settings.</param>
        /// <returns>Der Task mit dem PDF.</returns>
        private async Task<byte[]> DownloadPdfAsync(string url, ITRechtKanzleiLegalTextsSettings settings)
        {
            // Keeps the last download error for the final exception; it stays null if no failed
            // request reported one.
            string error = null;
            // PdfDownloadRetries counts whole attempts. Each attempt starts again at the original
            // URL and may follow redirects.
            for (int attempt = 0; attempt < ITRechtKanzleiLegalTextsDefaults.PdfDownloadRetries; attempt++)
            {
                string currentUrl = url;
                // An attempt makes at most six requests: the original one plus five redirects. A
                // longer chain ends the attempt without an exception, and the next attempt starts
                // over.
                for (int redirects = 0; redirects <= 5; redirects++)
                {
                    // Every URL, including each redirect target, must pass the scheme and host
                    // rules. A redirect to a host outside the list throws at once, and that throw
                    // is not retried.
                    CheckPdfUrl(currentUrl, settings);
                    (byte[] content, int _, string redirectUrl, string downloadError) = await _httpClient.DownloadAsync(currentUrl,
                        ITRechtKanzleiLegalTextsDefaults.MaxPdfBytes, ITRechtKanzleiLegalTextsDefaults.PdfDownloadTimeoutSeconds);
                    if (content != null)
                    {
                        return content;
                    }

                    // A download that is too large ends the import at once, while other failures
                    // are retried.
                    if (downloadError == "content_too_large")
                    {
                        // The message states the limit in whole MiB; the integer division rounds
                        // down.
                        throw new LtiException(LtiErrorCode.MaximumDocumentPdfSizeReached,
                            string.Format(LtiMessages.PdfTooLarge, ITRechtKanzleiLegalTextsDefaults.MaxPdfBytes / 1048576));
                    }

                    error = downloadError;
                    // Without a redirect target the request simply failed, so the code leaves the
                    // redirect loop and the next attempt starts from the original URL.
                    if (redirectUrl == null)
                    {
                        break;
                    }

                    currentUrl = redirectUrl;
                }
            }

            // Reached only after every attempt has failed; the message carries the last error
            // string, which may be null.
            throw new LtiException(LtiErrorCode.FailedDocumentPdfDownload, string.Format(LtiMessages.PdfDownloadFailed, error));
        }

        /// <summary>
        /// Liest das PDF des Pushs (base64 oder URL) und prüft Inhalt, Größe und MD5-Summe.
        /// </summary>
        /// <param name="push">Der Push.</param>
        /// <param name="settings">Die Plugin-Settings.</param>
        /// <returns>Der Task mit dem PDF bzw. null, wenn der Push keines enthält.</returns>
        private async Task<byte[]> GetCheckedPdfAsync(LtiPushData push, ITRechtKanzleiLegalTextsSettings settings)
        {
            byte[] pdf;
            // A base64 PDF in the push wins over a URL. When neither is given, the method returns
            // null, and ImportAsync then clears a previously stored PDF.
            if (!string.IsNullOrWhiteSpace(push.Pdf))
            {
                try
                {
                    // Surrounding whitespace is trimmed, and text that is not valid base64 becomes
                    // an InvalidDocumentPdf error instead of a FormatException.
                    pdf = Convert.FromBase64String(push.Pdf.Trim());
                }
                catch (FormatException)
                {
                    throw new LtiException(LtiErrorCode.InvalidDocumentPdf, LtiMessages.PdfNotBase64);
                }
            }
            else if (!string.IsNullOrWhiteSpace(push.PdfUrl))
            {
                pdf = await DownloadPdfAsync(push.PdfUrl.Trim(), settings);
            }
            else
            {
                return null;
            }

            // This size check matters mostly for base64 input, whose decoding has no limit;
            // downloads already pass MaxPdfBytes to the HTTP client.
            if (pdf.Length > ITRechtKanzleiLegalTextsDefaults.MaxPdfBytes)
            {
                throw new LtiException(LtiErrorCode.MaximumDocumentPdfSizeReached,
                    string.Format(LtiMessages.PdfTooLarge, ITRechtKanzleiLegalTextsDefaults.MaxPdfBytes / 1048576));
            }

            // A PDF file starts with the five ASCII bytes "%PDF-", so anything shorter than five
            // bytes or with another start is refused.
            if (pdf.Length < 5 || System.Text.Encoding.ASCII.GetString(pdf, 0, 5) != "%PDF-")
            {
                throw new LtiException(LtiErrorCode.InvalidDocumentPdf, LtiMessages.PdfInvalid);
            }

            // The MD5 is optional. When it is given, it is compared as hex text ignoring case, so
            // upper- and lowercase digests both match.
            if (!string.IsNullOrWhiteSpace(push.PdfMd5Hash)
                && !string.Equals(Convert.ToHexString(MD5.HashData(pdf)), push.PdfMd5Hash.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new LtiException(LtiErrorCode.FailedDocumentPdfMd5Check, LtiMessages.PdfMd5Mismatch);
            }

            return pdf;
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Schreibt einen Push in das zugeordnete Shop-Thema (Startsprache: Titel und Text des Themas, sonst
        /// die lokalisierten Werte), sichert den bisherigen Stand als Historie, speichert das PDF und den
        /// Rechtstext-Datensatz. Ein Probelauf prüft alles und schreibt nichts.
        /// </summary>
        /// <param name="push">Der Push.</param>
        /// <param name="store">Der Ziel-Shop.</param>
        /// <param name="language">Die Sprache des Rechtstexts.</param>
        /// <param name="settings">Die Plugin-Settings des Shops.</param>
        /// <param name="dryRun">True=Probelauf.</param>
        /// <returns>Der Task mit dem Import-Resultat.</returns>
        public virtual async Task<LegalTextImportResult> ImportAsync(LtiPushData push,
            Store store,
            Language language,
            ITRechtKanzleiLegalTextsSettings settings,
            bool dryRun)
        {
            // GetTextType returns null for a type name it does not know, which becomes a protocol
            // error naming the type element.
            LegalTextType type = ITRechtKanzleiLegalTextsDefaults.GetTextType(push.Type)
                ?? throw new LtiException(LtiErrorCode.InvalidDocumentType, string.Format(LtiMessages.ElementInvalid, LtiDefaults.RechtstextType));
            // DryRun is set first so that every return path below carries it.
            LegalTextImportResult result = new() { DryRun = dryRun };

            //Zuordnung des Typs zu einem Thema
            int topicId = ITRechtKanzleiLegalTextsDefaults.GetTopicId(settings, type);
            // TopicDoNotImport switches import off for this type, and nothing is downloaded or
            // read after this check.
            if (topicId == ITRechtKanzleiLegalTextsDefaults.TopicDoNotImport)
            {
                throw new LtiException(LtiErrorCode.ConfigurationIncomplete, LtiMessages.ImportSwitchedOff);
            }

            //das PDF vor jedem Schreibvorgang prüfen
            byte[] pdf = await GetCheckedPdfAsync(push, settings);
            // The hash is stored in lowercase to match legalText.PdfMd5 below. Null stands for no
            // PDF, so two pushes without a PDF compare as equal.
            string pdfMd5 = pdf == null ? null : Convert.ToHexString(MD5.HashData(pdf)).ToLowerInvariant();

            // Pushes are written one at a time, and a push that cannot take the lock within
            // ImportLockTimeout fails with Busy instead of waiting. The PDF was fetched above, so
            // a slow download does not hold the lock.
            if (!await ImportLock.WaitAsync(ITRechtKanzleiLegalTextsDefaults.ImportLockTimeout))
            {
                throw new LtiException(LtiErrorCode.SaveDocumentError, LtiMessages.Busy);
            }

            // Every path inside, including exceptions and early returns, releases the lock in
            // finally.
            try
            {
                Topic topic = null;
                // A configured topic id must exist. For TopicCreateNew, a dry run only reports
                // that a topic would be created, and a real import creates one.
                if (topicId != ITRechtKanzleiLegalTextsDefaults.TopicCreateNew)
                {
                    topic = await _topicService.GetTopicByIdAsync(topicId)
                        ?? throw new LtiException(LtiErrorCode.ConfigurationDocumentNotFound,
                            string.Format(LtiMessages.SaveTopicError, $"the topic {topicId} does not exist."));
                }
                else if (dryRun)
                {
                    // A dry run with a new topic stops here, because there is no old text or URL
                    // to compare. TopicId and TargetUrl stay unset and Changed keeps its default.
                    result.TopicCreated = true;
                    result.Warnings.Add("A new topic would be created.");
                    return result;
                }
                else
                {
                    bool multiStore = (await _storeService.GetAllStoresAsync()).Count > 1;
                    try
                    {
                        topic = await CreateTopicAsync(type, push, store, multiStore, settings);
                    }
                    catch (Exception exception)
                    {
                        // Any failure while creating the topic becomes SaveDocumentError, with the
                        // original exception kept as inner exception.
                        throw new LtiException(LtiErrorCode.SaveDocumentError, string.Format(LtiMessages.CreateTopicError, exception.Message), exception);
                    }

                    result.TopicCreated = true;
                    result.Warnings.Add($"Topic '{topic.SystemName}' (ID {topic.Id}) created.");
                }

                //Startsprache: Titel und Text des Themas, sonst die lokalisierten Werte
                Language primaryLanguage = await GetPrimaryLanguageAsync(store);
                // A store without a primary language counts as primary, so the topic's own Title
                // and Body are used. Any other language reads and writes localized values.
                bool isPrimary = primaryLanguage == null || primaryLanguage.Id == language.Id;
                string oldTitle = isPrimary ? topic.Title : await GetLocalizedValueAsync(language.Id, topic.Id, nameof(Topic.Title));
                string oldBody = isPrimary ? topic.Body : await GetLocalizedValueAsync(language.Id, topic.Id, nameof(Topic.Body));

                string html = push.Html;
                string htmlHash = ITRechtKanzleiLegalTextsDefaults.GetHtmlHash(html);
                LegalText legalText = await _legalTextService.GetLegalTextAsync(store.Id, type, language.Id);
                // A write happens as soon as anything differs: a new topic, no record yet, a new
                // HTML hash compared with the record, a topic body whose hash no longer matches
                // the pushed HTML, or a changed PDF. For example, identical HTML and PDF in the
                // record but a different body in the topic still counts as changed, and the body
                // is overwritten.
                bool changed = result.TopicCreated
                    || legalText == null
                    || legalText.HtmlHash != htmlHash
                    || ITRechtKanzleiLegalTextsDefaults.GetHtmlHash(oldBody) != htmlHash
                    || legalText.PdfMd5 != pdfMd5;

                result.TopicId = topic.Id;
                result.Changed = changed;
                // TargetUrl is also computed for dry runs and unchanged texts, because the push
                // response returns it in every case.
                result.TargetUrl = await GetTopicUrlAsync(topic, store, language);
                // Dry runs and unchanged texts end here, after all lookups but before any write.
                if (dryRun || !changed)
                {
                    await LogDebugAsync(settings.showDebugInfo, $"Import {type} {language.UniqueSeoCode}: {result.Result}, Thema {topic.Id}.");
                    return result;
                }

                try
                {
                    //bisherigen Stand als Historie sichern (ein neu angelegtes Thema hat keinen)
                    if (!result.TopicCreated)
                    {
                        // The old state is saved with language id 0 for the primary language.
                        // WriteLogAsync later links the returned history id to the log entry.
                        result.HistoryIds.Add(await AddHistoryWithBackupsAsync(store.Id, type, topic.Id,
                            isPrimary ? 0 : language.Id, oldTitle, oldBody));
                    }

                    // For the primary language the topic entity itself changes. For other
                    // languages the localized values are saved at once, before UpdateTopicAsync.
                    if (isPrimary)
                    {
                        topic.Body = html;
                        if (settings.UpdateTopicTitle)
                        {
                            topic.Title = push.Title;
                        }
                    }
                    else
                    {
                        await _localizedEntityService.SaveLocalizedValueAsync(topic, t => t.Body, html, language.Id);
                        if (settings.UpdateTopicTitle)
                        {
                            await _localizedEntityService.SaveLocalizedValueAsync(topic, t => t.Title, push.Title, language.Id);
                        }
                    }

                    // PublishTopic only ever sets Published to true; it never unpublishes a topic.
                    if (settings.PublishTopic)
                    {
                        topic.Published = true;
                    }

                    // The topic is updated even for a non-primary language, where only Published
                    // may have changed.
                    await _topicService.UpdateTopicAsync(topic);
                }
                catch (Exception exception)
                {
                    // A failure while saving the history or the topic becomes SaveDocumentError,
                    // with the original exception kept.
                    throw new LtiException(LtiErrorCode.SaveDocumentError, string.Format(LtiMessages.SaveTopicError, exception.Message), exception);
                }

                //PDF speichern, das vorherige löschen
                DateTime now = DateTime.UtcNow;
                // On a first import the record exists only in memory here; it is inserted at the
                // end, after the PDF step.
                legalText ??= new LegalText { StoreId = store.Id, TextType = type, LanguageId = language.Id, CreatedOnUtc = now };
                // The PDF is replaced only when its hash changed. The new download is saved before
                // the old one is deleted, so a failed save leaves the previous PDF and the
                // record's fields as they were.
                if (legalText.PdfMd5 != pdfMd5)
                {
                    try
                    {
                        int previousDownloadId = legalText.PdfDownloadId;
                        // Without a PDF in the push, download is null and the record's PDF fields
                        // are cleared. The file name falls back to the protocol name of the type
                        // when PdfFileNameBase is empty.
                        Nop.Core.Domain.Media.Download download = pdf == null ? null : await _pdfService.SavePdfAsync(pdf,
                            string.IsNullOrEmpty(push.PdfFileNameBase) ? ITRechtKanzleiLegalTextsDefaults.GetLtiTypeName(type) : push.PdfFileNameBase);
                        legalText.PdfDownloadId = download?.Id ?? 0;
                        legalText.PdfSize = pdf?.Length ?? 0;
                        legalText.PdfFileName = download == null ? null : download.Filename + download.Extension;
                        legalText.PdfMd5 = pdfMd5;
                        // Zero means the record had no previous PDF.
                        if (previousDownloadId > 0)
                        {
                            await _pdfService.DeleteDownloadAsync(previousDownloadId);
                        }
                    }
                    catch (Exception exception)
                    {
                        throw new LtiException(LtiErrorCode.SavePdfError, string.Format(LtiMessages.SavePdfError, exception.Message), exception);
                    }
                }

                //Rechtstext-Datensatz einfügen oder aktualisieren
                legalText.TopicId = topic.Id;
                legalText.LanguageCode = push.Language;
                legalText.CountryCode = push.Country;
                legalText.Title = push.Title;
                legalText.Html = html;
                legalText.PlainText = push.Text;
                legalText.HtmlHash = htmlHash;
                legalText.PdfSourceUrl = push.PdfUrl;
                legalText.UpdatedOnUtc = now;
                legalText.LastPushOnUtc = now;
                // Id 0 means the record was created above and has not been stored yet.
                if (legalText.Id == 0)
                {
                    await _legalTextService.InsertLegalTextAsync(legalText);
                }
                else
                {
                    await _legalTextService.UpdateLegalTextAsync(legalText);
                }

                await LogDebugAsync(settings.showDebugInfo, $"Import {type} {language.UniqueSeoCode}: Thema {topic.Id} aktualisiert, {result.TargetUrl}.");
                return result;
            }
            finally
            {
                // The lock is released once for each successful WaitAsync. The Busy throw happens
                // outside the try, so a lock that was never taken is never released.
                ImportLock.Release();
            }
        }

        #endregion
    }
}
