/*
 * Declares the storage contract for legal text log entries, covering writing them, reading them
 * through a filtered, paged search, and removing them singly, in bulk or by age.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

public interface ILegalTextLogService
{
    Task<bool> InsertAsync(LegalTextLog logItem);
    /// <summary>
    /// Every filter is optional, and the default page size of int.MaxValue puts all matches on one
    /// page.
    /// </summary>
    Task<IPagedList<LegalTextLog>> SearchAsync(
        DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null,
        int? storeId = null,
        int? resultId = null,
        int? textTypeId = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);
    Task<LegalTextLog> GetByIdAsync(int id);
    Task DeleteAsync(LegalTextLog logItem);
    Task DeleteAsync(int[] ids);
    Task ClearAsync();
    Task<int> DeleteOldRecordsAsync();
}
