using Nop.Core;
using Nop.Data;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

/// <summary>
/// Represents the legal text service implementation
/// </summary>
public class LegalTextService : ILegalTextService
{
    #region Fields

    private readonly IRepository<LegalText> _legalTextRepository;
    private readonly IRepository<LegalTextHistory> _historyRepository;
    private readonly IRepository<LegalTextEmailAttachment> _emailAttachmentRepository;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="legalTextRepository">Legal text repository</param>
    /// <param name="historyRepository">History repository</param>
    /// <param name="emailAttachmentRepository">Email attachment repository</param>
    public LegalTextService(IRepository<LegalText> legalTextRepository,
        IRepository<LegalTextHistory> historyRepository,
        IRepository<LegalTextEmailAttachment> emailAttachmentRepository)
    {
        _legalTextRepository = legalTextRepository;
        _historyRepository = historyRepository;
        _emailAttachmentRepository = emailAttachmentRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get legal text by store id, text type and language
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="type">Legal text type</param>
    /// <param name="languageId">Language identifier</param>
    /// <returns>Legal text</returns>
    public virtual async Task<LegalText> GetLegalTextAsync(int storeId, LegalTextType type, int languageId)
    {
        var typeId = (int)type;

        return await _legalTextRepository.Table
            .Where(lt => lt.StoreId == storeId && lt.TextTypeId == typeId && lt.LanguageId == languageId)
            .OrderBy(lt => lt.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Get legal text by identifier
    /// </summary>
    /// <param name="id">Legal text identifier</param>
    /// <returns>Legal text</returns>
    public virtual async Task<LegalText> GetLegalTextByIdAsync(int id)
    {
        if (id <= 0)
            return null;

        return await _legalTextRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Get legal texts by store and topic identifier
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="topicId">Topic identifier</param>
    /// <returns>List of legal texts</returns>
    public virtual async Task<IList<LegalText>> GetLegalTextsByTopicAsync(int storeId, int topicId)
    {
        return await _legalTextRepository.Table
            .Where(lt => lt.StoreId == storeId && lt.TopicId == topicId)
            .ToListAsync();
    }

    /// <summary>
    /// Get legal texts by store and language
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="languageId">Language identifier</param>
    /// <returns>List of legal texts</returns>
    public virtual async Task<IList<LegalText>> GetLegalTextsByLanguageAsync(int storeId, int languageId)
    {
        return await _legalTextRepository.Table
            .Where(lt => lt.StoreId == storeId && lt.LanguageId == languageId)
            .ToListAsync();
    }

    /// <summary>
    /// Search legal texts
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="textTypeId">Text type identifier</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Retrieved legal texts</returns>
    public virtual async Task<IPagedList<LegalText>> SearchLegalTextsAsync(int? storeId = null,
        int? textTypeId = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _legalTextRepository.Table;

        if (storeId.HasValue)
            query = query.Where(lt => lt.StoreId == storeId.Value);

        if (textTypeId.HasValue)
            query = query.Where(lt => lt.TextTypeId == textTypeId.Value);

        query = query
            .OrderBy(lt => lt.StoreId)
            .ThenBy(lt => lt.TextTypeId)
            .ThenBy(lt => lt.LanguageId);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Get all legal text entries
    /// </summary>
    /// <returns>List of legal texts</returns>
    public virtual async Task<IList<LegalText>> GetAllLegalTextsAsync()
    {
        return await _legalTextRepository.Table.ToListAsync();
    }

    /// <summary>
    /// Insert legal text entry
    /// </summary>
    /// <param name="legalText">Legal text</param>
    public virtual async Task InsertLegalTextAsync(LegalText legalText)
    {
        ArgumentNullException.ThrowIfNull(legalText);

        await _legalTextRepository.InsertAsync(legalText, false);
    }

    /// <summary>
    /// Update legal text entry
    /// </summary>
    /// <param name="legalText">Legal text</param>
    public virtual async Task UpdateLegalTextAsync(LegalText legalText)
    {
        ArgumentNullException.ThrowIfNull(legalText);

        await _legalTextRepository.UpdateAsync(legalText, false);
    }

    /// <summary>
    /// Insert legal text history entry
    /// </summary>
    /// <param name="history">Legal text history</param>
    public virtual async Task InsertHistoryAsync(LegalTextHistory history)
    {
        ArgumentNullException.ThrowIfNull(history);

        await _historyRepository.InsertAsync(history, false);
    }

    /// <summary>
    /// Get legal text history entry by identifier
    /// </summary>
    /// <param name="id">History entry identifier</param>
    /// <returns>Legal text history</returns>
    public virtual async Task<LegalTextHistory> GetHistoryByIdAsync(int id)
    {
        if (id <= 0)
            return null;

        return await _historyRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Get history entries by topic and log ID
    /// </summary>
    /// <param name="topicId">Topic identifier</param>
    /// <param name="logId">Log identifier</param>
    /// <returns>List of history entries</returns>
    public virtual async Task<IList<LegalTextHistory>> GetHistoryByLogIdAsync(int topicId, int logId)
    {
        if (logId <= 0)
            return new List<LegalTextHistory>();

        return await _historyRepository.Table
            .Where(h => h.TopicId == topicId && h.LogId == logId)
            .OrderBy(h => h.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Search history entries
    /// </summary>
    /// <param name="topicId">Topic identifier</param>
    /// <param name="languageId">Language identifier (optional)</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Retrieved legal text history entries</returns>
    public virtual async Task<IPagedList<LegalTextHistory>> SearchHistoryAsync(int topicId,
        int? languageId = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _historyRepository.Table
            .Where(h => h.TopicId == topicId);

        if (languageId.HasValue)
            query = query.Where(h => h.LanguageId == languageId.Value || h.LanguageId == 0);

        query = query
            .OrderByDescending(h => h.CreatedOnUtc)
            .ThenByDescending(h => h.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Set log ID on history entries
    /// </summary>
    /// <param name="historyIds">History entry identifiers</param>
    /// <param name="logId">Log identifier</param>
    public virtual async Task SetHistoryLogIdAsync(IList<int> historyIds, int logId)
    {
        if (historyIds == null || !historyIds.Any())
            return;

        var entries = await _historyRepository.Table
            .Where(h => historyIds.Contains(h.Id))
            .ToListAsync();

        foreach (var entry in entries)
        {
            entry.LogId = logId;
            await _historyRepository.UpdateAsync(entry, false);
        }
    }

    /// <summary>
    /// Trim history to keep only the last N versions per text (topic + language combination)
    /// </summary>
    /// <param name="versionsToKeep">Number of versions to retain per text</param>
    /// <returns>Number of history entries deleted</returns>
    public virtual async Task<int> TrimHistoryAsync(int versionsToKeep)
    {
        // Fetch only the minimal data needed for grouping and Id collection
        var allHistory = (await _historyRepository.Table
            .Select(h => new { h.Id, h.TopicId, h.LanguageId, h.CreatedOnUtc })
            .ToListAsync())
            .ToLookup(h => new { h.TopicId, h.LanguageId }, h => h);

        var historyToDelete = new List<int>();

        foreach (var group in allHistory)
        {
            // Order by creation date descending, then by ID descending
            var orderedHistory = group
                .OrderByDescending(h => h.CreatedOnUtc)
                .ThenByDescending(h => h.Id)
                .Skip(versionsToKeep)
                .Select(h => h.Id);

            historyToDelete.AddRange(orderedHistory);
        }

        // Batch deletes to avoid SQL parameter limit
        var deleted = 0;
        foreach (var chunk in historyToDelete.Chunk(1000))
        {
            deleted += await _historyRepository.DeleteAsync(h => chunk.Contains(h.Id));
        }

        return deleted;
    }

    /// <summary>
    /// Get email attachment for a store and language
    /// </summary>
    /// <param name="storeId">Store identifier</param>
    /// <param name="languageId">Language identifier (0 = default fallback)</param>
    /// <returns>Email attachment or null</returns>
    public virtual async Task<LegalTextEmailAttachment> GetEmailAttachmentAsync(int storeId, int languageId)
    {
        return await _emailAttachmentRepository.Table
            .Where(a => a.StoreId == storeId && a.LanguageId == languageId)
            .OrderBy(a => a.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Get all email attachments
    /// </summary>
    /// <returns>List of email attachments</returns>
    public virtual async Task<IList<LegalTextEmailAttachment>> GetAllEmailAttachmentsAsync()
    {
        return await _emailAttachmentRepository.Table.ToListAsync();
    }

    /// <summary>
    /// Save (insert or update) an email attachment
    /// </summary>
    /// <param name="attachment">Email attachment</param>
    public virtual async Task SaveEmailAttachmentAsync(LegalTextEmailAttachment attachment)
    {
        ArgumentNullException.ThrowIfNull(attachment);

        if (attachment.Id == 0)
            await _emailAttachmentRepository.InsertAsync(attachment, false);
        else
            await _emailAttachmentRepository.UpdateAsync(attachment, false);
    }

    #endregion
}
