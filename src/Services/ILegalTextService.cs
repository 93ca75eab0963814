/*
 * Declares the storage contract behind legal texts: the current text for each store, type and
 * language, a per-topic version history that can be tied to log entries and trimmed, and an email
 * attachment per store and language.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

public interface ILegalTextService
{
    Task<LegalText> GetLegalTextAsync(int storeId, LegalTextType type, int languageId);
    Task<LegalText> GetLegalTextByIdAsync(int id);
    Task<IList<LegalText>> GetLegalTextsByTopicAsync(int storeId, int topicId);
    Task<IList<LegalText>> GetLegalTextsByLanguageAsync(int storeId, int languageId);
    /// <summary>
    /// Both filters are optional, and with the default paging all matching texts come back as one
    /// page.
    /// </summary>
    Task<IPagedList<LegalText>> SearchLegalTextsAsync(
        int? storeId = null,
        int? textTypeId = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);
    Task<IList<LegalText>> GetAllLegalTextsAsync();
    Task InsertLegalTextAsync(LegalText legalText);
    Task UpdateLegalTextAsync(LegalText legalText);

    Task InsertHistoryAsync(LegalTextHistory history);
    Task<LegalTextHistory> GetHistoryByIdAsync(int id);
    /// <summary>
    /// History rows are looked up by topic and log id together, so one log entry can be linked to
    /// several saved versions.
    /// </summary>
    Task<IList<LegalTextHistory>> GetHistoryByLogIdAsync(int topicId, int logId);
    Task<IPagedList<LegalTextHistory>> SearchHistoryAsync(int topicId, int? languageId = null, int pageIndex = 0, int pageSize = int.MaxValue);
    /// <summary>
    /// Assigns the same log id to every history row in the list in a single call.
    /// </summary>
    Task SetHistoryLogIdAsync(IList<int> historyIds, int logId);
    /// <summary>
    /// Takes the number of versions to keep and returns an int.
    /// </summary>
    Task<int> TrimHistoryAsync(int versionsToKeep);

    Task<LegalTextEmailAttachment> GetEmailAttachmentAsync(int storeId, int languageId);
    Task<IList<LegalTextEmailAttachment>> GetAllEmailAttachmentsAsync();
    Task SaveEmailAttachmentAsync(LegalTextEmailAttachment attachment);
}
