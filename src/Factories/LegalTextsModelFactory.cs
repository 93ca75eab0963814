/*
 * Builds the admin view models for the legal texts plugin: the configuration page, the document
 * grid, history search, list and detail, and log search, list and detail. Each method reads from
 * the injected setting, store, topic, language, legal text, log and import services and maps the
 * entities onto plugin models. Along the way it converts UTC timestamps to the user's time and
 * localizes enum labels. Grid methods turn the 1-based Page into a 0-based page index for the
 * search call and map rows inside the delegate handed to PrepareToGridAsync. Store and language
 * lookups are loaded once per call into dictionaries, but topics are fetched one row at a time.
 */
using System.Globalization;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Services;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Services.Topics;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Factories;

/// <summary>
/// Holds no state of its own beyond the injected services, so one instance can serve any number of
/// requests; every public method is virtual and can be overridden.
/// </summary>
public class LegalTextsModelFactory : ILegalTextsModelFactory
{
    #region Fields

    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly ILanguageService _languageService;
    private readonly ILegalTextImportService _importService;
    private readonly ILegalTextLogService _logService;
    private readonly ILegalTextService _legalTextService;
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IStoreService _storeService;
    private readonly ITopicService _topicService;
    private readonly TestDataPlugin _testDataPlugin;
    /// <summary>
    /// GetResourceAsync prepends this to short keys, so "Log.All" becomes the full plugin resource
    /// key; PrepareLogSearchModelAsync builds the same key inline.
    /// </summary>
    private const string RESOURCE_PREFIX = "Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.";

    #endregion

    #region Ctor

    public LegalTextsModelFactory(IDateTimeHelper dateTimeHelper,
        ILanguageService languageService,
        ILegalTextImportService importService,
        ILegalTextLogService logService,
        ILegalTextService legalTextService,
        ILocalizationService localizationService,
        ISettingService settingService,
        IStoreContext storeContext,
        IStoreService storeService,
        ITopicService topicService,
        TestDataPlugin testDataPlugin)
    {
        _dateTimeHelper = dateTimeHelper;
        _languageService = languageService;
        _importService = importService;
        _logService = logService;
        _legalTextService = legalTextService;
        _localizationService = localizationService;
        _settingService = settingService;
        _storeContext = storeContext;
        _storeService = storeService;
        _topicService = topicService;
        _testDataPlugin = testDataPlugin;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Resolves a plugin resource by its short key through the localization service for the current
    /// working language.
    /// </summary>
    private async Task<string> GetResourceAsync(string key)
    {
        return await _localizationService.GetResourceAsync($"{RESOURCE_PREFIX}{key}");
    }

    /// <summary>
    /// Falls back to SystemName when Title is null, empty or whitespace only, so a topic titled "
    /// " is shown by its system name.
    /// </summary>
    private static string GetTopicDisplayTitle(Nop.Core.Domain.Topics.Topic topic)
    {
        if (!string.IsNullOrWhiteSpace(topic.Title))
            return topic.Title;

        return topic.SystemName;
    }

    /// <summary>
    /// True only for a language-specific row (LanguageId above 0) whose old title and old body are
    /// both null or empty; a standard-language row (LanguageId 0) never counts, and whitespace-only
    /// text counts as present.
    /// </summary>
    private static bool HasNoTranslation(LegalTextHistory history)
    {
        return history.LanguageId > 0
            && string.IsNullOrEmpty(history.OldTitle)
            && string.IsNullOrEmpty(history.OldBody);
    }

    /// <summary>
    /// Keeps a configured topic visible in the dropdown even when the store-scoped list lacks it,
    /// and reports whether it is gone. Ids of zero or below and ids already listed (compared as
    /// invariant strings) return false with no lookup. A topic that still exists but was not listed
    /// is appended under its real label and returns false. If the lookup returns null, a
    /// placeholder such as "ID 42 (missing text)" is appended and true is returned, so the select
    /// can still show the stored value. The passed list is modified in place.
    /// </summary>
    private async Task<bool> SelectedTopicMissingAsync(IList<SelectListItem> items, int topicId, string missingText)
    {
        if (topicId <= 0 || items.Any(item => item.Value == topicId.ToString(CultureInfo.InvariantCulture)))
            return false;

        var topic = await _topicService.GetTopicByIdAsync(topicId);
        if (topic is not null)
        {
            items.Add(new SelectListItem($"{GetTopicDisplayTitle(topic)} (ID {topic.Id}, {topic.SystemName})",
                topic.Id.ToString(CultureInfo.InvariantCulture)));
            return false;
        }

        items.Add(new SelectListItem($"ID {topicId} ({missingText})",
            topicId.ToString(CultureInfo.InvariantCulture)));
        return true;
    }

    #endregion

    #region Common

    /// <summary>
    /// Prepare the configuration model
    /// </summary>
    /// <param name="storeScope">Store Scope</param>
    /// <returns>Configuration model</returns>
    public virtual async Task<ConfigurationModel> PrepareConfigurationModelAsync(int storeScope)
    {
        // Settings are loaded for the chosen scope; when a store is chosen, a second load without
        // a store id gives the store-independent values.
        var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(storeScope);
        // At scope 0 both variables point to the same object; the fields taken from
        // effectiveSettings below get no override flag.
        var effectiveSettings = storeScope > 0
            ? await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>()
            : settings;
        var stores = await _storeService.GetAllStoresAsync();
        // The scope store is used when a store is chosen; the ??= covers both scope 0 and an id
        // whose lookup returns null, so store is the current store in those cases.
        var store = storeScope > 0
            ? await _storeService.GetStoreByIdAsync(storeScope)
            : null;
        store ??= await _storeContext.GetCurrentStoreAsync();
        // EndpointUrl, AccountId and the test language list are all based on the store resolved
        // above, not on the raw scope number.
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            Enabled = settings.Enabled,
            EndpointUrl = LegalTextsSelfTestService.GetEndpointUrl(store),
            ApiToken = effectiveSettings.ApiToken,
            RequireHttps = effectiveSettings.RequireHttps,
            IsMultiStore = stores.Count > 1,
            AccountId = store.Id,
            TermsTopicId = settings.TermsTopicId,
            PrivacyTopicId = settings.PrivacyTopicId,
            WithdrawalTopicId = settings.WithdrawalTopicId,
            ImprintTopicId = settings.ImprintTopicId,
            UpdateTopicTitle = settings.UpdateTopicTitle,
            PublishTopic = settings.PublishTopic,
            AllowedCountries = settings.AllowedCountries,
            ShowPdfLink = settings.ShowPdfLink,
            AttachPdfToOrderEmail = settings.AttachPdfToOrderEmail,
            AllowedPdfHosts = effectiveSettings.AllowedPdfHosts,
            HistoryVersionsToKeep = effectiveSettings.HistoryVersionsToKeep,
            LogRetentionDays = effectiveSettings.LogRetentionDays,
            showDebugInfo = effectiveSettings.showDebugInfo,
            SerialNumber = effectiveSettings.SerialNumber,
            LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync(),
            StoreUrl = await _testDataPlugin.GetStoreUrlAsync(),
            TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd(),
            TestAction = ITRechtKanzleiLegalTextsDefaults.TEST_ACTION_CHECK_CREDENTIALS,
            TestTypeId = (int)LegalTextType.Terms
        };

        // Fetched once and reused for the four missing-topic checks further down.
        var topicMissingText = await GetResourceAsync("Configure.TopicMissing");

        // The two sentinel options from the defaults are added first so they sit at the top of the
        // dropdown, above every real topic.
        var selectAllTopicsText = await GetResourceAsync("Configure.SelectAllTopics");
        model.AvailableTopics.Add(new SelectListItem(
            selectAllTopicsText,
            ITRechtKanzleiLegalTextsDefaults.TopicCreateNew.ToString(CultureInfo.InvariantCulture)));

        var noTopicSelectedText = await GetResourceAsync("Configure.NoTopicSelected");
        model.AvailableTopics.Add(new SelectListItem(
            noTopicSelectedText,
            ITRechtKanzleiLegalTextsDefaults.TopicDoNotImport.ToString(CultureInfo.InvariantCulture)));

        // Includes hidden topics; sorting by SystemName and then Id keeps topics that share a
        // system name in a stable order.
        var topics = await _topicService.GetAllTopicsAsync(storeScope, true, showHidden: true);
        foreach (var topic in topics.OrderBy(topic => topic.SystemName).ThenBy(topic => topic.Id))
            model.AvailableTopics.Add(new SelectListItem(
                $"{GetTopicDisplayTitle(topic)} (ID {topic.Id}, {topic.SystemName})",
                topic.Id.ToString(CultureInfo.InvariantCulture)));

        // This must run after the topic list is filled; otherwise every configured id would look
        // unlisted, be looked up again and be appended a second time.
        model.TermsTopicMissing = await SelectedTopicMissingAsync(model.AvailableTopics, settings.TermsTopicId,
            topicMissingText);
        model.PrivacyTopicMissing = await SelectedTopicMissingAsync(model.AvailableTopics, settings.PrivacyTopicId,
            topicMissingText);
        model.WithdrawalTopicMissing = await SelectedTopicMissingAsync(model.AvailableTopics,
            settings.WithdrawalTopicId, topicMissingText);
        model.ImprintTopicMissing = await SelectedTopicMissingAsync(model.AvailableTopics, settings.ImprintTopicId,
            topicMissingText);

        // The three test actions use the defaults constants as values; the model's initial
        // TestAction matches the first entry.
        var availableTestActionText = await GetResourceAsync("Configure.AvailableTestAction");
        model.AvailableTestActions.Add(new SelectListItem(availableTestActionText,
            ITRechtKanzleiLegalTextsDefaults.TEST_ACTION_CHECK_CREDENTIALS));

        var availableTestAccountListActionText = await GetResourceAsync("Configure.AvailableTestAction.WriteChecklistItem");
        model.AvailableTestActions.Add(new SelectListItem(availableTestAccountListActionText,
            ITRechtKanzleiLegalTextsDefaults.TEST_ACTION_GET_ACCOUNT_LIST));

        var availableTestPushActionText = await GetResourceAsync("Configure.AvailableTestAction.Push");
        model.AvailableTestActions.Add(new SelectListItem(availableTestPushActionText,
            ITRechtKanzleiLegalTextsDefaults.TEST_ACTION_PUSH));

        // Terms only supplies the enum type to ToSelectListAsync; each item is copied into a new
        // SelectListItem that carries just Text and Value.
        model.AvailableTestTypes = (await LegalTextType.Terms.ToSelectListAsync(false))
            .Select(type => new SelectListItem(type.Text, type.Value)).ToList();

        // Test languages come from the resolved store; TestLanguageId falls back to 0 when the
        // import service finds no primary language.
        var languages = await _importService.GetStoreLanguagesAsync(store.Id);
        model.AvailableTestLanguages = languages
            .Select(language => new SelectListItem($"{language.Name} ({language.UniqueSeoCode})",
                language.Id.ToString(CultureInfo.InvariantCulture)))
            .ToList();
        model.TestLanguageId = (await _importService.GetPrimaryLanguageAsync(store))?.Id ?? 0;

        // The embedded log grid starts at 10 rows, with 10, 20, 50 and 100 offered.
        model.LogSearchModel.SetGridPageSize(10, "10, 20, 50, 100");

        // Override flags exist only at store scope and only for the fields read from the scoped
        // settings; at scope 0 they keep their defaults.
        if (storeScope > 0)
        {
            model.Enabled_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.Enabled, storeScope);
            model.TermsTopicId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.TermsTopicId, storeScope);
            model.PrivacyTopicId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.PrivacyTopicId, storeScope);
            model.WithdrawalTopicId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.WithdrawalTopicId, storeScope);
            model.ImprintTopicId_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ImprintTopicId, storeScope);
            model.UpdateTopicTitle_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.UpdateTopicTitle, storeScope);
            model.PublishTopic_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.PublishTopic, storeScope);
            model.AllowedCountries_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.AllowedCountries, storeScope);
            model.ShowPdfLink_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.ShowPdfLink, storeScope);
            model.AttachPdfToOrderEmail_OverrideForStore =
                await _settingService.SettingExistsAsync(settings, x => x.AttachPdfToOrderEmail, storeScope);
        }

        return model;
    }

    #endregion

    #region Document

    /// <summary>
    /// Pages legal texts and maps each row. A store or language missing from the dictionaries falls
    /// back to the raw store id or language code. PageUrl is set only when topic, store and
    /// language all resolve, and otherwise stays null. PdfInfo divides the byte size by 1024 as a
    /// decimal and formats it with N0 in the current culture, so 153600 bytes shows as "150 KB" and
    /// 1500 bytes as "1 KB".
    /// </summary>
    public virtual async Task<LegalTextDocumentListModel> PrepareDocumentListModelAsync(
        LegalTextDocumentSearchModel searchModel)
    {
        // A null search model is rejected before any service call.
        ArgumentNullException.ThrowIfNull(searchModel);

        var texts = await _legalTextService.SearchLegalTextsAsync(pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        // Loaded once so the row mapping below needs no store query per row.
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id);
        // Hidden languages are included, so texts in a disabled language still show its name.
        var languages = (await _languageService.GetAllLanguagesAsync(showHidden: true)).ToDictionary(language => language.Id);
        return await new LegalTextDocumentListModel().PrepareToGridAsync(searchModel, texts, () =>
            texts.SelectAwait(async text =>
            {
                var topic = await _topicService.GetTopicByIdAsync(text.TopicId);
                var store = stores.GetValueOrDefault(text.StoreId);
                var language = languages.GetValueOrDefault(text.LanguageId);
                return new LegalTextDocumentModel
                {
                    Id = text.Id,
                    StoreName = store?.Name ?? text.StoreId.ToString(CultureInfo.InvariantCulture),
                    TextTypeId = text.TextTypeId,
                    TextType = await _localizationService.GetLocalizedEnumAsync(text.TextType),
                    LanguageId = text.LanguageId,
                    LanguageName = language is not null
                        ? $"{language.Name} ({text.LanguageCode})"
                        : text.LanguageCode,
                    CountryCode = text.CountryCode,
                    Title = text.Title,
                    TopicId = text.TopicId,
                    TopicExists = topic is not null,
                    TopicName = topic is not null
                        ? $"{GetTopicDisplayTitle(topic)} (ID {topic.Id})"
                        : $"Topic ID {text.TopicId}",
                    PageUrl = topic is not null && store is not null && language is not null
                        ? await _importService.GetTopicUrlAsync(topic, store, language)
                        : null,
                    HasPdf = text.PdfDownloadId > 0,
                    PdfInfo = text.PdfDownloadId > 0
                        ? $"{text.PdfFileName} ({text.PdfSize / 1024M:N0} KB)"
                        : null,
                    UpdatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(text.UpdatedOnUtc, DateTimeKind.Utc),
                    LastPushOn = await _dateTimeHelper.ConvertToUserTimeAsync(text.LastPushOnUtc, DateTimeKind.Utc)
                };
            }));
    }

    /// <summary>
    /// Fills the display labels for the history page and sets the default grid page size. A missing
    /// topic is shown as "ID n". When LanguageId is 0 no lookup is made and LanguageName stays
    /// null.
    /// </summary>
    public virtual async Task<LegalTextHistorySearchModel> PrepareHistorySearchModelAsync(
        LegalTextHistorySearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var topic = await _topicService.GetTopicByIdAsync(searchModel.TopicId);
        searchModel.TopicName = topic is not null
            ? $"{GetTopicDisplayTitle(topic)} (ID {topic.Id}, {topic.SystemName})"
            : $"ID {searchModel.TopicId}";
        var language = searchModel.LanguageId > 0
            ? await _languageService.GetLanguageByIdAsync(searchModel.LanguageId)
            : null;
        searchModel.LanguageName = language?.Name;
        searchModel.SetGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Pages the history of one topic. A LanguageId of 0 or below is passed as null instead of an
    /// id. Both resource texts are fetched once before the row mapping. Language 0 is labelled with
    /// the standard text, and an unknown id with its number. OldTitle is replaced by the
    /// no-translation text when HasNoTranslation holds, and OldBody is left out of list rows.
    /// </summary>
    public virtual async Task<LegalTextHistoryListModel> PrepareHistoryListModelAsync(
        LegalTextHistorySearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var history = await _legalTextService.SearchHistoryAsync(searchModel.TopicId,
            searchModel.LanguageId > 0 ? searchModel.LanguageId : null, searchModel.Page - 1, searchModel.PageSize);

        var languages = (await _languageService.GetAllLanguagesAsync(showHidden: true)).ToDictionary(language => language.Id);

        var standardText = await GetResourceAsync("History.LanguageStandard");
        var noTranslationText = await GetResourceAsync("History.NoTranslation");
        return await new LegalTextHistoryListModel().PrepareToGridAsync(searchModel, history, () =>
            history.SelectAwait(async item => new LegalTextHistoryModel
            {
                Id = item.Id,
                TopicId = item.TopicId,
                LanguageId = item.LanguageId,
                LanguageName = item.LanguageId == 0 ? standardText :
                                   languages.GetValueOrDefault(item.LanguageId)?.Name ?? item.LanguageId.ToString(CultureInfo.InvariantCulture),
                TextType = await _localizationService.GetLocalizedEnumAsync(item.TextType),
                OldTitle = HasNoTranslation(item) ? noTranslationText : item.OldTitle,
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(item.CreatedOnUtc, DateTimeKind.Utc),
                LogId = item.LogId
            }));
    }

    /// <summary>
    /// Builds the detail view for one history row, including OldBody. The lookups are skipped for a
    /// LanguageId or StoreId of 0. StoreName is null when no store resolves. The standard-language
    /// label here comes from the "Document.LanguageStandard" key.
    /// </summary>
    public virtual async Task<LegalTextHistoryModel> PrepareHistoryModelAsync(LegalTextHistory history)
    {
        ArgumentNullException.ThrowIfNull(history);

        var topic = await _topicService.GetTopicByIdAsync(history.TopicId);
        var language = history.LanguageId > 0
            ? await _languageService.GetLanguageByIdAsync(history.LanguageId)
            : null;
        var store = history.StoreId > 0
            ? await _storeService.GetStoreByIdAsync(history.StoreId)
            : null;
        return new LegalTextHistoryModel
        {
            Id = history.Id,
            TopicId = history.TopicId,
            TopicName = topic is not null
                ? $"{GetTopicDisplayTitle(topic)} (ID {topic.Id}, {topic.SystemName})"
                : $"Topic ID {history.TopicId}",
            LanguageId = history.LanguageId,
            LanguageName = history.LanguageId == 0
                ? await GetResourceAsync("Document.LanguageStandard")
                : language?.Name ?? history.LanguageId.ToString(CultureInfo.InvariantCulture),
            TextType = await _localizationService.GetLocalizedEnumAsync(history.TextType),
            StoreName = store?.Name,
            OldTitle = HasNoTranslation(history)
                ? await GetResourceAsync("History.NoTranslation")
                : history.OldTitle,
            OldBody = history.OldBody,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(history.CreatedOnUtc, DateTimeKind.Utc),
            LogId = history.LogId
        };
    }

    #endregion

    #region Log

    /// <summary>
    /// Fills the filter dropdowns for the log page. The lists are appended to, so calling this
    /// twice on the same model doubles the entries.
    /// </summary>
    public virtual async Task<LegalTextLogSearchModel> PrepareLogSearchModelAsync(LegalTextLogSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var allText = await _localizationService.GetResourceAsync(
            $"{RESOURCE_PREFIX}Log.All");

        // The store filter's "all" entry uses FILTER_ALL, while the result filter below uses
        // FILTER_ALL_RESULTS, and each "all" entry is placed at index 0.
        searchModel.AvailableStores.Add(new SelectListItem(allText, ITRechtKanzleiLegalTextsDefaults.FILTER_ALL));
        foreach (var store in await _storeService.GetAllStoresAsync())
            searchModel.AvailableStores.Add(new SelectListItem(store.Name,
                store.Id.ToString(CultureInfo.InvariantCulture)));

        searchModel.AvailableResults = (await LegalTextLogResult.Info.ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        searchModel.AvailableResults.Insert(0,
            new SelectListItem(allText, ITRechtKanzleiLegalTextsDefaults.FILTER_ALL_RESULTS));

        searchModel.AvailableTextTypes = (await LegalTextType.Terms.ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        searchModel.AvailableTextTypes.Insert(0,
            new SelectListItem(allText, ITRechtKanzleiLegalTextsDefaults.FILTER_ALL));

        searchModel.SetGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Pages log entries with optional filters.
    /// </summary>
    public virtual async Task<LegalTextLogListModel> PrepareLogListModelAsync(LegalTextLogSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // The date filters are taken as the user's own time zone and turned into UTC for the
        // search.
        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();
        var createdFrom = searchModel.CreatedFrom == null
            ? (DateTime?)null
            : _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedFrom.Value, timeZone);
        // One day is added to the end date so log entries from anywhere within the chosen last day
        // are included, not just those at its midnight.
        var createdTo = searchModel.CreatedTo == null
            ? (DateTime?)null
            : _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedTo.Value, timeZone).AddDays(1);

        // StoreId and TextTypeId count as filters only above 0, but ResultId counts from 0, so 0
        // is a real result value and only negative numbers mean all results.
        var logItems = await _logService.SearchAsync(createdFrom, createdTo,
            searchModel.StoreId > 0 ? searchModel.StoreId : null,
            searchModel.ResultId >= 0 ? searchModel.ResultId : null,
            searchModel.TextTypeId > 0 ? searchModel.TextTypeId : null, searchModel.Page - 1, searchModel.PageSize);

        // Store names are loaded once; an entry whose store no longer exists gets a null
        // StoreName.
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        // TextType is localized only for a TextTypeId above 0, by casting the stored int to
        // LegalTextType, and is null otherwise.
        return await new LegalTextLogListModel().PrepareToGridAsync(searchModel, logItems, () =>
            logItems.SelectAwait(async logItem => new LegalTextLogModel
            {
                Id = logItem.Id,
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc),
                StoreName = stores.GetValueOrDefault(logItem.StoreId),
                Action = logItem.Action,
                TextTypeId = logItem.TextTypeId,
                TextType = logItem.TextTypeId > 0
                    ? await _localizationService.GetLocalizedEnumAsync((LegalTextType)logItem.TextTypeId)
                    : null,
                LanguageCode = logItem.LanguageCode,
                CountryCode = logItem.CountryCode,
                Title = logItem.Title,
                ResultId = logItem.ResultId,
                Result = await _localizationService.GetLocalizedEnumAsync(logItem.Result),
                ErrorCode = logItem.ErrorCode,
                TopicId = logItem.TopicId,
                Message = logItem.Message,
                IpAddress = logItem.IpAddress,
                DurationMs = logItem.DurationMs,
                IsTest = logItem.IsTest
            }));
    }

    /// <summary>
    /// Builds the detail view for one log entry, which adds Request, Response and RequestBytes to
    /// the fields shown in the grid. The store is looked up only for a StoreId above 0, and
    /// TextType follows the same rule as in the list.
    /// </summary>
    public virtual async Task<LegalTextLogModel> PrepareLogModelAsync(LegalTextLog logItem)
    {
        ArgumentNullException.ThrowIfNull(logItem);

        var store = logItem.StoreId > 0 ? await _storeService.GetStoreByIdAsync(logItem.StoreId) : null;
        return new LegalTextLogModel
        {
            Id = logItem.Id,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc),
            StoreName = store?.Name,
            Action = logItem.Action,
            TextTypeId = logItem.TextTypeId,
            TextType = logItem.TextTypeId > 0
                ? await _localizationService.GetLocalizedEnumAsync((LegalTextType)logItem.TextTypeId)
                : null,
            LanguageCode = logItem.LanguageCode,
            CountryCode = logItem.CountryCode,
            Title = logItem.Title,
            ResultId = logItem.ResultId,
            Result = await _localizationService.GetLocalizedEnumAsync(logItem.Result),
            ErrorCode = logItem.ErrorCode,
            TopicId = logItem.TopicId,
            Message = logItem.Message,
            IpAddress = logItem.IpAddress,
            DurationMs = logItem.DurationMs,
            IsTest = logItem.IsTest,
            Request = logItem.Request,
            Response = logItem.Response,
            RequestBytes = logItem.RequestBytes
        };
    }

    #endregion
}
