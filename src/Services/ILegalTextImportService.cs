/*
 * Declares how pushed legal texts reach a store: languages are resolved per store, a push is
 * imported for one store and language, optionally as a dry run, and a saved history entry can be
 * restored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

public interface ILegalTextImportService
{
    Task<IList<Language>> GetStoreLanguagesAsync(int storeId);
    Task<Language> MatchLanguageAsync(string languageCode, int storeId);
    Task<Language> GetPrimaryLanguageAsync(Store store);
    Task<string> GetTopicUrlAsync(Topic topic, Store store, Language language);
    Task<LegalTextImportResult> ImportAsync(LtiPushData push, Store store, Language language, ITRechtKanzleiLegalTextsSettings settings, bool dryRun);
    /// <summary>
    /// Reports the outcome as a success flag plus a message instead of a result object.
    /// </summary>
    Task<(bool Success, string Message)> RestoreAsync(int historyId, string ipAddress);
}
