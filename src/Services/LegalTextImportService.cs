using System.Diagnostics;
using System.Linq.Expressions;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Logger;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services
{
    /// <summary>
    /// Schreibt abgerufene Rechtstexte in die Shop-Themen, führt je Sprach-Version eine Historie und
    /// stellt frühere Fassungen wieder her. Schreibvorgänge laufen unter einem prozessweiten Import-Lock.
    /// </summary>
    public partial class LegalTextImportService : ILegalTextImportService
    {
        #region Felder

        /// <summary>
        /// Prozessweiter Import-Lock: serialisiert Import und Wiederherstellung.
        /// </summary>
        private static readonly SemaphoreSlim ImportLock = new(1, 1);

        private readonly ZENDATRALogger _zendatraLogger;
        private readonly ILanguageService _languageService;
        private readonly ILegalTextLogService _logService;
        private readonly ILegalTextService _legalTextService;
        private readonly ILocalizedEntityService _localizedEntityService;
        private readonly ISettingService _settingService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IStoreService _storeService;
        private readonly ITopicService _topicService;
        private readonly ITopicTemplateService _topicTemplateService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly LegalTextsPdfService _pdfService;
        private readonly LegalTextsHttpClient _httpClient;

        #endregion

        #region Konstruktor

        /// <summary>
        /// Erstellt eine neue Instanz der <see cref="LegalTextImportService"/>-Klasse.
        /// </summary>
        /// <param name="zendatraLogger">Der MelveVo-Logger.</param>
        /// <param name="languageService">Der Sprach-Service.</param>
        /// <param name="logService">Der Log-Service.</param>
        /// <param name="legalTextService">Der Service für Rechtstexte.</param>
        /// <param name="localizedEntityService">Der lokalisierte Entity-Service.</param>
        /// <param name="settingService">Der Setting-Service.</param>
        /// <param name="storeMappingService">Der StoreMapping-Service.</param>
        /// <param name="storeService">Der Store-Service.</param>
        /// <param name="topicService">Der Themen-Service.</param>
        /// <param name="topicTemplateService">Der Themen-Vorlagen-Service.</param>
        /// <param name="urlRecordService">Der URL-Record-Service.</param>
        /// <param name="pdfService">Der PDF-Service.</param>
        /// <param name="httpClient">Der HTTP-Client für PDF-Downloads.</param>
        public LegalTextImportService(ZENDATRALogger zendatraLogger,
            ILanguageService languageService,
            ILegalTextLogService logService,
            ILegalTextService legalTextService,
            ILocalizedEntityService localizedEntityService,
            ISettingService settingService,
            IStoreMappingService storeMappingService,
            IStoreService storeService,
            ITopicService topicService,
            ITopicTemplateService topicTemplateService,
            IUrlRecordService urlRecordService,
            LegalTextsPdfService pdfService,
            LegalTextsHttpClient httpClient)
        {
            _zendatraLogger = zendatraLogger;
            _languageService = languageService;
            _logService = logService;
            _legalTextService = legalTextService;
            _localizedEntityService = localizedEntityService;
            _settingService = settingService;
            _storeMappingService = storeMappingService;
            _storeService = storeService;
            _topicService = topicService;
            _topicTemplateService = topicTemplateService;
            _urlRecordService = urlRecordService;
            _pdfService = pdfService;
            _httpClient = httpClient;
        }

        #endregion

        #region Hilfsmethoden

        /// <summary>
        /// Schreibt eine Meldung in das Plugin-Log, wenn der Debug-Modus aktiv ist.
        /// </summary>
        /// <param name="debug">True=Debug-Modus aktiv.</param>
        /// <param name="message">Die Meldung.</param>
        private async Task LogDebugAsync(bool debug, string message)
        {
            if (debug)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Gibt einen noch freien Systemnamen für ein neues Thema des Typs zurück; ist der Standardname
        /// belegt, wird die Store-Id und bei Bedarf ein fortlaufender Zähler angehängt.
        /// </summary>
        /// <param name="type">Der Rechtstext-Typ.</param>
        /// <param name="storeId">Die Store-Id.</param>
        /// <returns>Der Task mit dem freien Systemnamen.</returns>
        private async Task<string> GetNextFreeTopicSystemNameAsync(LegalTextType type, int storeId)
        {
            string baseName = ITRechtKanzleiLegalTextsDefaults.GetTopicSystemName(type);
            HashSet<string> existingNames = (await _topicService.GetAllTopicsAsync(0, true, true))
                .Select(topic => topic.SystemName ?? string.Empty)
                .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

            if (!existingNames.Contains(baseName))
            {
                return baseName;
            }

            string systemName = $"{baseName}_{storeId}";
            int suffix = 2;
            while (existingNames.Contains(systemName))
            {
                systemName = $"{baseName}_{storeId}_{suffix}";
                suffix++;
            }

            return systemName;
        }

        /// <summary>
        /// Legt ein neues Shop-Thema für den Push an (Slug, optional Store-Zuordnung) und merkt dessen Id
        /// in den Plugin-Settings.
        /// </summary>
        /// <param name="type">Der Rechtstext-Typ.</param>
        /// <param name="push">Der Push.</param>
        /// <param name="store">Der Ziel-Shop.</param>
        /// <param name="multiStore">True=nur diesem Shop zuordnen und Settings shopbezogen speichern.</param>
        /// <param name="settings">Die Plugin-Settings.</param>
        /// <returns>Der Task mit dem neuen Thema.</returns>
        private async Task<Topic> CreateTopicAsync(LegalTextType type,
            LtiPushData push,
            Store store,
            bool multiStore,
            ITRechtKanzleiLegalTextsSettings settings)
        {
            IList<TopicTemplate> templates = await _topicTemplateService.GetAllTopicTemplatesAsync();
            int templateId = templates.FirstOrDefault()?.Id ?? 0;
            string systemName = await GetNextFreeTopicSystemNameAsync(type, store.Id);

            Topic targetTopic = new()
            {
                SystemName = systemName,
                Title = push.Title,
                Body = push.Html,
                Published = true,
                AccessibleWhenStoreClosed = true,
                IncludeInSitemap = true,
                DisplayOrder = 1,
                TopicTemplateId = templateId,
                LimitedToStores = multiStore
            };
            await _topicService.InsertTopicAsync(targetTopic);

            string slug = await _urlRecordService.ValidateSeNameAsync(targetTopic, null, targetTopic.Title, true);
            await _urlRecordService.SaveSlugAsync(targetTopic, slug, 0);

            //im Multi-Store-Modus nur diesem Shop zuordnen
            if (multiStore)
            {
                await _storeMappingService.InsertStoreMappingAsync(targetTopic, store.Id);
            }

            ITRechtKanzleiLegalTextsDefaults.SetTopicId(settings, type, targetTopic.Id);
            switch (type)
            {
                case LegalTextType.Terms:
                    await SaveScopedSettingAsync(settings, s => s.TermsTopicId, store.Id, multiStore);
                    break;
                case LegalTextType.Privacy:
                    await SaveScopedSettingAsync(settings, s => s.PrivacyTopicId, store.Id, multiStore);
                    break;
                case LegalTextType.Withdrawal:
                    await SaveScopedSettingAsync(settings, s => s.WithdrawalTopicId, store.Id, multiStore);
                    break;
                default:
                    await SaveScopedSettingAsync(settings, s => s.ImprintTopicId, store.Id, multiStore);
                    break;
            }

            await _settingService.ClearCacheAsync();

            return targetTopic;
        }

        /// <summary>
        /// Speichert eine Setting-Eigenschaft shopbezogen, wenn Multi-Store aktiv ist oder bereits ein
        /// shopbezogener Wert existiert, sonst global.
        /// </summary>
        /// <param name="settings">Die Plugin-Settings.</param>
        /// <param name="keySelector">Die zu speichernde Eigenschaft.</param>
        /// <param name="storeId">Die Store-Id.</param>
        /// <param name="multiStore">True=Multi-Store aktiv.</param>
        private async Task SaveScopedSettingAsync(ITRechtKanzleiLegalTextsSettings settings,
            Expression<Func<ITRechtKanzleiLegalTextsSettings, int>> keySelector,
            int storeId,
            bool multiStore)
        {
            bool storeScoped = multiStore
                || await _settingService.SettingExistsAsync(settings, keySelector, storeId);

            await _settingService.SaveSettingAsync(settings, keySelector, storeScoped ? storeId : 0, false);
        }

        /// <summary>
        /// Legt einen Historieneintrag mit dem bisherigen Titel und Text an.
        /// </summary>
        /// <param name="storeId">Die Store-Id.</param>
        /// <param name="type">Der Rechtstext-Typ.</param>
        /// <param name="topicId">Die Themen-Id.</param>
        /// <param name="languageId">Die Sprach-Id (0 = Standardfassung).</param>
        /// <param name="oldTitle">Der bisherige Titel (höchstens 400 Zeichen werden gespeichert).</param>
        /// <param name="oldBody">Der bisherige Text.</param>
        /// <param name="keepEmpty">False=bei leerem Titel und Text keinen Eintrag anlegen.</param>
        /// <returns>Der Task mit der Id des Eintrags bzw. 0, wenn keiner angelegt wurde.</returns>
        private async Task<int> AddHistoryWithBackupsAsync(int storeId,
            LegalTextType type,
            int topicId,
            int languageId,
            string oldTitle,
            string oldBody,
            bool keepEmpty = true)
        {
            if (!keepEmpty && string.IsNullOrEmpty(oldTitle) && string.IsNullOrEmpty(oldBody))
            {
                return 0;
            }

            LegalTextHistory history = new()
            {
                StoreId = storeId,
                TextType = type,
                TopicId = topicId,
                LanguageId = languageId,
                OldTitle = oldTitle?.Length > 400 ? oldTitle[..400] : oldTitle,
                OldBody = oldBody,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _legalTextService.InsertHistoryAsync(history);

            return history.Id;
        }

        /// <summary>
        /// Liest einen lokalisierten Wert eines Themas.
        /// </summary>
        /// <param name="languageId">Die Sprach-Id.</param>
        /// <param name="topicId">Die Themen-Id.</param>
        /// <param name="key">Der Schlüssel des lokalisierten Werts.</param>
        /// <returns>Der Task mit dem Wert bzw. einer leeren Zeichenkette.</returns>
        private async Task<string> GetLocalizedValueAsync(int languageId, int topicId, string key)
        {
            return await _localizedEntityService.GetLocalizedValueAsync(languageId, topicId, nameof(Topic), key)
                ?? string.Empty;
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Gibt die Sprachen eines Shops zurück.
        /// </summary>
        /// <param name="storeId">Die Store-Id.</param>
        /// <returns>Der Task mit den Sprachen.</returns>
        public virtual async Task<IList<Language>> GetStoreLanguagesAsync(int storeId)
        {
            return await _languageService.GetAllLanguagesAsync(false, storeId);
        }

        /// <summary>
        /// Ordnet einen Sprachcode (ISO-2-Buchstabe) einer Sprache des jeweiligen Shops zu: zuerst über
        /// den <see cref="Language.UniqueSeoCode"/>, sonst über die ersten zwei Zeichen der Sprachkultur.
        /// Case-insensitiv, null bei Leereingabe oder Nichttreffer.
        /// </summary>
        /// <param name="languageCode">Der Sprachcode.</param>
        /// <param name="storeId">Die Store-Id.</param>
        /// <returns>Der Task mit der passenden Sprache.</returns>
        public virtual async Task<Language> MatchLanguageAsync(string languageCode, int storeId)
        {
            string code = (languageCode ?? string.Empty).Trim();
            if (code.Length == 0)
            {
                return null;
            }

            IList<Language> languages = await GetStoreLanguagesAsync(storeId);

            //zuerst Treffer über den Seo-Code
            return languages.FirstOrDefault(language => string.Equals(language.UniqueSeoCode, code, 
                    StringComparison.InvariantCultureIgnoreCase)) 
                //sonst über den ISO-2-Kopf der Sprachkultur
                ?? languages.FirstOrDefault(language => (language.LanguageCulture ?? string.Empty).Length >= 2 
                    && string.Equals(language.LanguageCulture[..2], code, 
                    StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Gibt die Startsprache eines Shops zurück; ohne Startsprach-Treffer irgendeine Sprache des Shops.
        /// </summary>
        /// <param name="store">Der Shop.</param>
        /// <returns>Der Task mit der Sprache bzw. null, wenn der Shop keine Sprache hat.</returns>
        public virtual async Task<Language> GetPrimaryLanguageAsync(Store store)
        {
            IList<Language> storeLanguages = await GetStoreLanguagesAsync(store.Id);

            //Startsprache des Shops; ohne Treffer irgendeine Sprache des Shops
            return storeLanguages.FirstOrDefault(language => language.Id == store.DefaultLanguageId) 
                ?? storeLanguages.FirstOrDefault();
        }

        /// <summary>
        /// Gibt die URL eines Themas im Shop zurück (mit Sprach-Prefix bei SEO-URLs für Sprachen).
        /// </summary>
        /// <param name="topic">Das Thema.</param>
        /// <param name="store">Der Shop.</param>
        /// <param name="language">Die Sprache.</param>
        /// <returns>Der Task mit der öffentlichen Themen-URL.</returns>
        public virtual async Task<string> GetTopicUrlAsync(Topic topic, Store store, Language language)
        {
            LocalizationSettings localizationSettings = await _settingService.LoadSettingAsync<LocalizationSettings>(store.Id);
            string seName = await _urlRecordService.GetSeNameAsync(topic, language?.Id, true, true);
            string baseUrl = (store.Url ?? string.Empty).TrimEnd('/') + "/";

            //Sprach-Prefix nur bei aktivierten SEO-URLs für Sprachen
            return localizationSettings.SeoFriendlyUrlsForLanguagesEnabled && language != null
                ? $"{baseUrl}{language.UniqueSeoCode}/{seName}"
                : $"{baseUrl}{seName}";
        }

        /// <summary>
        /// Stellt eine vorherige Fassung eines Themas aus einem Historieneintrag wieder her, unter dem
        /// Import-Lock. Der aktuelle Stand jeder Sprach-Version wird vorher als Historie gesichert.
        /// </summary>
        /// <param name="historyId">Die Id des wiederherzustellenden Historieneintrags.</param>
        /// <param name="ipAddress">Die anfordernde IP.</param>
        /// <returns>Resultat (Erfolg) und Log-Text.</returns>
        public virtual async Task<(bool Success, string Message)> RestoreAsync(int historyId, string ipAddress)
        {
            LegalTextHistory history = await _legalTextService.GetHistoryByIdAsync(historyId);
            if (history == null)
            {
                return (false, "Historieneintrag nicht gefunden, nichts wiederhergestellt.");
            }

            Topic topic = await _topicService.GetTopicByIdAsync(history.TopicId);
            if (topic == null)
            {
                return (false, $"Das Shop-Thema {history.TopicId} fehlt, es kann nichts zurück geschrieben werden.");
            }

            if (!await ImportLock.WaitAsync(ITRechtKanzleiLegalTextsDefaults.ImportLockTimeout))
            {
                return (false, "Ein anderer Import läuft gerade, bitte später erneut versuchen.");
            }

            Stopwatch stopwatch = Stopwatch.StartNew();
            List<int> restoredHistoryIds = [];
            List<string> restoredLanguageLines = [];
            string firstLanguageCode = null;
            try
            {
                //Thema unter dem Lock erneut lesen
                topic = await _topicService.GetTopicByIdAsync(history.TopicId);
                if (topic == null)
                {
                    return (false, $"Das Shop-Thema {history.TopicId} fehlt, es kann nichts zurück geschrieben werden.");
                }

                IList<LegalTextHistory> restoreGroup = await _legalTextService.GetHistoryByLogIdAsync(topic.Id, history.LogId);
                List<LegalTextHistory> restoreEntries = [.. restoreGroup
                    .Where(version => version.Id != history.Id)
                    .Prepend(history)
                    .GroupBy(version => version.LanguageId)
                    .Select(group => group.First())
                    .OrderByDescending(version => version.LanguageId)];
                foreach (LegalTextHistory restoreEntry in restoreEntries)
                {
                    if (restoreEntry.LanguageId > 0)
                    {
                        string oldBody = await GetLocalizedValueAsync(restoreEntry.LanguageId, topic.Id, nameof(Topic.Body));
                        string oldTitle = await GetLocalizedValueAsync(restoreEntry.LanguageId, topic.Id, nameof(Topic.Title));
                        int restoredHistoryId = await AddHistoryWithBackupsAsync(
                            restoreEntry.StoreId,
                            restoreEntry.TextType,
                            topic.Id,
                            restoreEntry.LanguageId,
                            oldTitle,
                            oldBody);
                        restoredHistoryIds.Add(restoredHistoryId);

                        await _localizedEntityService.SaveLocalizedValueAsync(topic, t => t.Body,
                            restoreEntry.OldBody ?? string.Empty, restoreEntry.LanguageId);
                        await _localizedEntityService.SaveLocalizedValueAsync(topic, t => t.Title,
                            restoreEntry.OldTitle ?? string.Empty, restoreEntry.LanguageId);

                        string languageCode = (await _languageService.GetLanguageByIdAsync(restoreEntry.LanguageId))?.UniqueSeoCode
                            ?? restoreEntry.LanguageId.ToString();
                        firstLanguageCode ??= languageCode;
                        restoredLanguageLines.Add(string.IsNullOrEmpty(restoreEntry.OldBody)
                            ? "- Sprach-Version " + languageCode + ": leerer Text"
                            : "- Sprach-Version " + languageCode);
                    }
                    else
                    {
                        int restoredHistoryId = await AddHistoryWithBackupsAsync(
                            restoreEntry.StoreId,
                            restoreEntry.TextType,
                            topic.Id,
                            0,
                            topic.Title,
                            topic.Body);
                        restoredHistoryIds.Add(restoredHistoryId);

                        topic.Body = restoreEntry.OldBody ?? string.Empty;
                        if (!string.IsNullOrEmpty(restoreEntry.OldTitle))
                        {
                            topic.Title = restoreEntry.OldTitle;
                        }
                        await _topicService.UpdateTopicAsync(topic);

                        restoredLanguageLines.Add("- Standardfassung");
                    }
                }
            }
            finally
            {
                ImportLock.Release();
            }

            string text =
                $"Import-Log Restore:\n" +
                $"- Datum Quell-Import-Version: {history.CreatedOnUtc:dd.MM.yyyy HH:mm:ss} GMT.\n" +
                $"- Shop-Topic: {topic.SystemName} (ID: {topic.Id}).\n" +
                string.Join("\n", restoredLanguageLines);

            LegalTextLog log = new()
            {
                CreatedOnUtc = DateTime.UtcNow,
                StoreId = history.StoreId,
                TextTypeId = history.TextTypeId,
                Result = LegalTextLogResult.Info,
                TopicId = topic.Id,
                Action = "Restore",
                LanguageCode = firstLanguageCode,
                Title = history.OldTitle,
                Success = true,
                Message = text,
                IpAddress = ipAddress,
                DurationMs = (int)stopwatch.ElapsedMilliseconds
            };

            if (await _logService.InsertAsync(log))
            {
                await _legalTextService.SetHistoryLogIdAsync(
                    restoredHistoryIds.Where(id => id > 0).ToList(), log.Id);
            }

            return (true, text);
        }

        #endregion
    }
}
