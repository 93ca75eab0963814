/*
 * Contract for building the plugin's admin models: the configuration model for a store scope and
 * the document list. History and log each get a search model, a list built from that search model,
 * and a single-entry model built from an entity. Every method is asynchronous.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Factories
{
    public interface ILegalTextsModelFactory
    {
        Task<ConfigurationModel> PrepareConfigurationModelAsync(int storeScope);
        Task<LegalTextDocumentListModel> PrepareDocumentListModelAsync(LegalTextDocumentSearchModel searchModel);
        Task<LegalTextHistorySearchModel> PrepareHistorySearchModelAsync(LegalTextHistorySearchModel searchModel);
        Task<LegalTextHistoryListModel> PrepareHistoryListModelAsync(LegalTextHistorySearchModel searchModel);
        Task<LegalTextHistoryModel> PrepareHistoryModelAsync(LegalTextHistory history);
        Task<LegalTextLogSearchModel> PrepareLogSearchModelAsync(LegalTextLogSearchModel searchModel);
        Task<LegalTextLogListModel> PrepareLogListModelAsync(LegalTextLogSearchModel searchModel);
        Task<LegalTextLogModel> PrepareLogModelAsync(LegalTextLog logItem);
    }
}
