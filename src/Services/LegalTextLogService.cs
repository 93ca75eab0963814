using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Logger;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

/// <summary>
/// Service for legal text log management
/// </summary>
public class LegalTextLogService : ILegalTextLogService
{
    #region Fields

    private readonly ZENDATRALogger _zendatraLogger;
    private readonly IRepository<LegalTextLog> _logRepository;
    private readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public LegalTextLogService(
        ZENDATRALogger zendatraLogger,
        IRepository<LegalTextLog> logRepository,
        ISettingService settingService)
    {
        _zendatraLogger = zendatraLogger;
        _logRepository = logRepository;
        _settingService = settingService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Inserts a log item into the database.
    /// This method is fail-safe and will not throw exceptions.
    /// </summary>
    /// <param name="logItem">The log item to insert.</param>
    /// <returns>True if the log was inserted successfully, false otherwise.</returns>
    public virtual async Task<bool> InsertAsync(LegalTextLog logItem)
    {
        ArgumentNullException.ThrowIfNull(logItem);

        try
        {
            // Ensure proper string lengths
            logItem.Action = CommonHelper.EnsureMaximumLength(logItem.Action, 20);
            logItem.LanguageCode = CommonHelper.EnsureMaximumLength(logItem.LanguageCode, 10);
            logItem.CountryCode = CommonHelper.EnsureMaximumLength(logItem.CountryCode, 10);
            logItem.Title = CommonHelper.EnsureMaximumLength(logItem.Title, 400);
            logItem.IpAddress = CommonHelper.EnsureMaximumLength(logItem.IpAddress, 100);

            // Ensure CreatedOnUtc is set
            if (logItem.CreatedOnUtc == default)
            {
                logItem.CreatedOnUtc = DateTime.UtcNow;
            }

            await _logRepository.InsertAsync(logItem, false);

            return true;
        }
        catch (Exception exception)
        {
            // Fail-safe: write to plugin log but don't throw
            try
            {
                await _zendatraLogger.LogMessageAsync("Failed to insert legal text log: " + exception.Message);
            }
            catch
            {
                // Double fail-safe: if logging also fails, silently continue
            }

            return false;
        }
    }

    /// <summary>
    /// Gets all log items
    /// </summary>
    /// <param name="createdFromUtc">Log item creation from; null to load all records</param>
    /// <param name="createdToUtc">Log item creation to; null to load all records</param>
    /// <param name="storeId">Store identifier; null to load all records</param>
    /// <param name="resultId">Result identifier; null to load all records</param>
    /// <param name="textTypeId">Text type identifier; null to load all records</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Log items</returns>
    public virtual async Task<IPagedList<LegalTextLog>> SearchAsync(DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null, int? storeId = null, int? resultId = null, int? textTypeId = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _logRepository.Table;

        // Apply filters
        if (createdFromUtc.HasValue)
            query = query.Where(log => log.CreatedOnUtc >= createdFromUtc.Value);

        if (createdToUtc.HasValue)
            query = query.Where(log => log.CreatedOnUtc <= createdToUtc.Value);

        if (storeId.HasValue)
            query = query.Where(log => log.StoreId == storeId.Value);

        if (resultId.HasValue)
            query = query.Where(log => log.ResultId == resultId.Value);

        if (textTypeId.HasValue)
            query = query.Where(log => log.TextTypeId == textTypeId.Value);

        // Order by newest first
        query = query.OrderByDescending(log => log.CreatedOnUtc).ThenByDescending(log => log.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Gets a log item by identifier
    /// </summary>
    /// <param name="id">Log item identifier</param>
    /// <returns>Log item</returns>
    public virtual async Task<LegalTextLog> GetByIdAsync(int id)
    {
        if (id <= 0)
            return null;

        return await _logRepository.GetByIdAsync(id);
    }

    /// <summary>
    /// Deletes a log item
    /// </summary>
    /// <param name="logItem">Log item</param>
    public virtual async Task DeleteAsync(LegalTextLog logItem)
    {
        ArgumentNullException.ThrowIfNull(logItem);

        await _logRepository.DeleteAsync(logItem, false);
    }

    /// <summary>
    /// Deletes log items by identifiers
    /// </summary>
    /// <param name="ids">Log item identifiers</param>
    public virtual async Task DeleteAsync(int[] ids)
    {
        if (ids == null || ids.Length == 0)
            return;

        foreach (var id in ids)
        {
            var logItem = await GetByIdAsync(id);
            if (logItem != null)
                await DeleteAsync(logItem);
        }
    }

    /// <summary>
    /// Clears all log items (truncate)
    /// </summary>
    public virtual async Task ClearAsync()
    {
        await _logRepository.TruncateAsync();
    }

    /// <summary>
    /// Deletes log items older than the configured retention period
    /// </summary>
    /// <returns>Number of deleted log items</returns>
    public virtual async Task<int> DeleteOldRecordsAsync()
    {
        var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>();

        if (settings.LogRetentionDays <= 0)
            return 0;

        var createdBeforeUtc = DateTime.UtcNow.AddDays(-settings.LogRetentionDays);

        return await _logRepository.DeleteAsync(
            log => log.CreatedOnUtc < createdBeforeUtc);
    }

    #endregion
}
