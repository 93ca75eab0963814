// Stand-in for nopCommerce (Nop.Services): the services the plugin calls, working in memory.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Data;
using Nop.Services.Localization;

namespace Nop.Services
{
    public static class EnumExtensions
    {
        /// <summary>Select list of an enum's values with their localized names; the plugin marks no value as selected</summary>
        public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected) where TEnum : struct, Enum
        {
            var localizationService = Nop.Core.Infrastructure.EngineContext.Current.Resolve<ILocalizationService>();
            var values = new List<SelectListItem>();
            foreach (var value in Enum.GetValues<TEnum>())
                values.Add(new SelectListItem(await localizationService.GetLocalizedEnumAsync(value), Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture)));
            return new SelectList(values, "Value", "Text");
        }
    }
}

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new();
    }

    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>Settings per store ("type.property"), read with fallback to store 0</summary>
    public class SettingService : ISettingService
    {
        private readonly ConcurrentDictionary<(string Key, int StoreId), string> _values = new();

        private static string Key<T>(string property) => $"{typeof(T).Name}.{property}".ToLowerInvariant();

        private static string PropertyName<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            ((PropertyInfo)((MemberExpression)keySelector.Body).Member).Name;

        private static string ToText(object value) => value is IEnumerable<string> list
            ? string.Join(",", list)
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static object FromText(Type type, string text) => type == typeof(List<string>)
            ? text.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                if (_values.TryGetValue((Key<T>(property.Name), storeId), out var text) || _values.TryGetValue((Key<T>(property.Name), 0), out text))
                    property.SetValue(settings, FromText(property.PropertyType, text));
            }

            return Task.FromResult(settings);
        }

        public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                _values[(Key<T>(property.Name), storeId)] = ToText(property.GetValue(settings)) ?? string.Empty;
            return Task.CompletedTask;
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            _values[(Key<T>(PropertyName(keySelector)), storeId)] = ToText(keySelector.Compile()(settings)) ?? string.Empty;
            return Task.CompletedTask;
        }

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else
                _values.TryRemove((Key<T>(PropertyName(keySelector)), storeId), out _);
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            Task.FromResult(_values.ContainsKey((Key<T>(PropertyName(keySelector)), storeId)));

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = $"{typeof(T).Name}.".ToLowerInvariant();
            foreach (var key in _values.Keys.Where(key => key.Key.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                _values.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>Hands each event to every registered consumer of the current scope</summary>
    public class EventPublisher : IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            // A consumer that throws ends publishing here, and the exception reaches the caller,
            // whereas nopCommerce logs each consumer's exception and goes on with the other
            // consumers.
            foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }

    /// <summary>Locale resources; a missing resource reads as its key</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IWorkContext _workContext;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository, IRepository<Language> languageRepository, IWorkContext workContext)
        {
            _resourceRepository = resourceRepository;
            _languageRepository = languageRepository;
            _workContext = workContext;
        }

        public async Task<string> GetResourceAsync(string resourceKey)
        {
            var languageId = (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0;
            var matches = _resourceRepository.Table.Where(r => string.Equals(r.ResourceName, resourceKey, StringComparison.OrdinalIgnoreCase)).ToList();
            // When the working language has no such resource, another language's value is returned
            // here; nopCommerce does not fall back to other languages and returns the key.
            return (matches.FirstOrDefault(r => r.LanguageId == languageId) ?? matches.FirstOrDefault())?.ResourceValue ?? resourceKey;
        }

        public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct
        {
            var key = $"Enums.{typeof(TEnum).FullName}.{enumValue}";
            var text = await GetResourceAsync(key);
            // An untranslated value comes back as its raw name here, while nopCommerce splits it
            // into words, so OrderCompleted becomes Order Completed.
            return text == key ? enumValue.ToString() : text;
        }

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var language in _languageRepository.Table.ToList())
            {
                foreach (var (name, value) in resources)
                {
                    var existing = _resourceRepository.Table.FirstOrDefault(r => r.LanguageId == language.Id && string.Equals(r.ResourceName, name, StringComparison.OrdinalIgnoreCase));
                    if (existing == null)
                        await _resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value }, false);
                    else
                    {
                        existing.ResourceValue = value;
                        await _resourceRepository.UpdateAsync(existing, false);
                    }
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            await _resourceRepository.DeleteAsync(r => r.ResourceName.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase));
        }
    }

    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
        Task<Language> GetLanguageByIdAsync(int languageId);
    }

    public class LanguageService : ILanguageService
    {
        private readonly IRepository<Language> _languageRepository;

        public LanguageService(IRepository<Language> languageRepository) => _languageRepository = languageRepository;

        /// <summary>
        /// storeId is ignored here, while nopCommerce keeps only the languages mapped to that store
        /// when it is above zero.
        /// </summary>
        public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Language>>(_languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToList());

        public Task<Language> GetLanguageByIdAsync(int languageId) => _languageRepository.GetByIdAsync(languageId);
    }

    public interface ILocalizedEntityService
    {
        Task<string> GetLocalizedValueAsync(int languageId, int entityId, string localeKeyGroup, string localeKey);
        Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity;
    }

    public class LocalizedEntityService : ILocalizedEntityService
    {
        private readonly IRepository<LocalizedProperty> _repository;

        public LocalizedEntityService(IRepository<LocalizedProperty> repository) => _repository = repository;

        public Task<string> GetLocalizedValueAsync(int languageId, int entityId, string localeKeyGroup, string localeKey) =>
            Task.FromResult(_repository.Table.FirstOrDefault(p => p.LanguageId == languageId && p.EntityId == entityId
                && p.LocaleKeyGroup == localeKeyGroup && p.LocaleKey == localeKey)?.LocaleValue ?? string.Empty);

        /// <summary>
        /// An empty value is stored like any other here, while nopCommerce deletes the existing
        /// record for an empty or whitespace value and inserts none.
        /// </summary>
        public async Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity
        {
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var group = typeof(T).Name;
            var existing = _repository.Table.FirstOrDefault(p => p.LanguageId == languageId && p.EntityId == entity.Id && p.LocaleKeyGroup == group && p.LocaleKey == key);
            if (existing == null)
                await _repository.InsertAsync(new LocalizedProperty { EntityId = entity.Id, LanguageId = languageId, LocaleKeyGroup = group, LocaleKey = key, LocaleValue = localeValue }, false);
            else
            {
                existing.LocaleValue = localeValue;
                await _repository.UpdateAsync(existing, false);
            }
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task WarningAsync(string message, Exception exception = null);
        Task ErrorAsync(string message, Exception exception = null);
    }

    /// <summary>Writes to the host's console log</summary>
    public class Logger : ILogger
    {
        private readonly Microsoft.Extensions.Logging.ILogger<Logger> _logger;

        public Logger(Microsoft.Extensions.Logging.ILogger<Logger> logger) => _logger = logger;

        public Task WarningAsync(string message, Exception exception = null)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }

        public Task ErrorAsync(string message, Exception exception = null)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Media
{
    public interface IDownloadService
    {
        Task<Download> GetDownloadByIdAsync(int downloadId);
        Task InsertDownloadAsync(Download download);
        Task DeleteDownloadAsync(Download download);
    }

    public class DownloadService : IDownloadService
    {
        private readonly IRepository<Download> _repository;

        public DownloadService(IRepository<Download> repository) => _repository = repository;

        public Task<Download> GetDownloadByIdAsync(int downloadId) => _repository.GetByIdAsync(downloadId);
        public Task InsertDownloadAsync(Download download) => _repository.InsertAsync(download);
        public Task DeleteDownloadAsync(Download download) => _repository.DeleteAsync(download);
    }
}

namespace Nop.Services.Messages
{
    public enum NotifyType
    {
        Success,
        Error
    }

    public record NotifyData(NotifyType Type, string Message);

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
        Task ErrorNotificationAsync(Exception exception, bool logException = true);
    }

    /// <summary>Notifications of the current request, kept in TempData for the next page</summary>
    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "nop.notifications";
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
        private readonly Microsoft.AspNetCore.Mvc.ViewFeatures.ITempDataDictionaryFactory _tempDataFactory;

        public NotificationService(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor, Microsoft.AspNetCore.Mvc.ViewFeatures.ITempDataDictionaryFactory tempDataFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataFactory = tempDataFactory;
        }

        private void Add(NotifyType type, string message)
        {
            var context = _httpContextAccessor.HttpContext;
            if (context == null)
                return;
            var tempData = _tempDataFactory.GetTempData(context);
            var list = tempData.Peek(TempDataKey) is string json ? System.Text.Json.JsonSerializer.Deserialize<List<NotifyData>>(json) : new List<NotifyData>();
            list.Add(new NotifyData(type, message));
            tempData[TempDataKey] = System.Text.Json.JsonSerializer.Serialize(list);
        }

        /// <summary>
        /// encode is ignored and the message is stored as given, while nopCommerce HTML-encodes it
        /// when encode is true.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => Add(NotifyType.Success, message);
        public void ErrorNotification(string message, bool encode = true) => Add(NotifyType.Error, message);
        /// <summary>
        /// logException is ignored and nothing is logged, whereas nopCommerce logs the exception
        /// when it is true.
        /// </summary>
        public Task ErrorNotificationAsync(Exception exception, bool logException = true)
        {
            Add(NotifyType.Error, exception.Message);
            return Task.CompletedTask;
        }
    }

    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
        Task UpdateQueuedEmailAsync(QueuedEmail queuedEmail);
        Task<QueuedEmail> GetQueuedEmailByIdAsync(int queuedEmailId);
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        private readonly IRepository<QueuedEmail> _repository;

        public QueuedEmailService(IRepository<QueuedEmail> repository) => _repository = repository;

        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => _repository.InsertAsync(queuedEmail);
        public Task UpdateQueuedEmailAsync(QueuedEmail queuedEmail) => _repository.UpdateAsync(queuedEmail);
        public Task<QueuedEmail> GetQueuedEmailByIdAsync(int queuedEmailId) => _repository.GetByIdAsync(queuedEmailId);
    }

    /// <summary>Message token</summary>
    public class Token
    {
        public Token(string key, object value, bool neverHtmlEncoded = false)
        {
            Key = key;
            Value = value;
            NeverHtmlEncoded = neverHtmlEncoded;
        }

        public string Key { get; }
        public object Value { get; }
        public bool NeverHtmlEncoded { get; }
    }

    public class EntityTokensAddedEvent<T> where T : BaseEntity
    {
        public EntityTokensAddedEvent(T entity) => Entity = entity;

        public T Entity { get; }
    }

    public class MessageTokensAddedEvent
    {
        public MessageTokensAddedEvent(MessageTemplate message, IList<Token> tokens)
        {
            Message = message;
            Tokens = tokens;
        }

        public MessageTemplate Message { get; }
        public IList<Token> Tokens { get; }
    }

    public class AdditionalTokensAddedEvent
    {
        public IList<string> AdditionalTokens { get; } = new List<string>();

        public void AddTokens(params string[] additionalTokens)
        {
            foreach (var token in additionalTokens)
                AdditionalTokens.Add(token);
        }
    }
}

namespace Nop.Services.Security
{
    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    /// <summary>Sign-in is not rebuilt: every admin request is authorized</summary>
    public class PermissionService : IPermissionService
    {
        public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(true);
    }

    public static class StandardPermission
    {
        public static class Configuration
        {
            public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
        Task<Store> GetStoreByIdAsync(int storeId);
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _repository;

        public StoreService(IRepository<Store> repository) => _repository = repository;

        /// <summary>
        /// Stores are ordered by Id only here; nopCommerce orders by DisplayOrder first, a field
        /// this Store lacks.
        /// </summary>
        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(_repository.Table.OrderBy(s => s.Id).ToList());
        public Task<Store> GetStoreByIdAsync(int storeId) => _repository.GetByIdAsync(storeId);
    }

    public interface IStoreMappingService
    {
        Task InsertStoreMappingAsync<T>(T entity, int storeId) where T : BaseEntity;
    }

    public class StoreMappingService : IStoreMappingService
    {
        private readonly IRepository<StoreMapping> _repository;

        public StoreMappingService(IRepository<StoreMapping> repository) => _repository = repository;

        public Task InsertStoreMappingAsync<T>(T entity, int storeId) where T : BaseEntity =>
            _repository.InsertAsync(new StoreMapping { EntityId = entity.Id, EntityName = typeof(T).Name, StoreId = storeId });
    }
}

namespace Nop.Services.Topics
{
    public interface ITopicService
    {
        Task<IList<Topic>> GetAllTopicsAsync(int storeId, bool ignoreAcl = false, bool showHidden = false, bool onlyIncludedInTopMenu = false);
        Task<Topic> GetTopicByIdAsync(int topicId);
        Task InsertTopicAsync(Topic topic);
        Task UpdateTopicAsync(Topic topic);
    }

    public class TopicService : ITopicService
    {
        private readonly IRepository<Topic> _repository;
        private readonly IRepository<StoreMapping> _storeMappingRepository;

        public TopicService(IRepository<Topic> repository, IRepository<StoreMapping> storeMappingRepository)
        {
            _repository = repository;
            _storeMappingRepository = storeMappingRepository;
        }

        /// <summary>
        /// ignoreAcl and onlyIncludedInTopMenu are ignored here, while nopCommerce filters by ACL
        /// and by the top-menu flag.
        /// </summary>
        public Task<IList<Topic>> GetAllTopicsAsync(int storeId, bool ignoreAcl = false, bool showHidden = false, bool onlyIncludedInTopMenu = false)
        {
            var mappings = _storeMappingRepository.Table.Where(m => m.EntityName == nameof(Topic)).ToList();
            return Task.FromResult<IList<Topic>>(_repository.Table
                .Where(t => (showHidden || t.Published)
                    && (storeId == 0 || !t.LimitedToStores || mappings.Any(m => m.EntityId == t.Id && m.StoreId == storeId)))
                .OrderBy(t => t.DisplayOrder).ThenBy(t => t.SystemName).ToList());
        }

        public Task<Topic> GetTopicByIdAsync(int topicId) => _repository.GetByIdAsync(topicId);

        public Task InsertTopicAsync(Topic topic) => _repository.InsertAsync(topic);
        public Task UpdateTopicAsync(Topic topic) => _repository.UpdateAsync(topic);
    }

    public interface ITopicTemplateService
    {
        Task<IList<TopicTemplate>> GetAllTopicTemplatesAsync();
    }

    public class TopicTemplateService : ITopicTemplateService
    {
        private readonly IRepository<TopicTemplate> _repository;

        public TopicTemplateService(IRepository<TopicTemplate> repository) => _repository = repository;

        public Task<IList<TopicTemplate>> GetAllTopicTemplatesAsync() => Task.FromResult<IList<TopicTemplate>>(_repository.Table.ToList());
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity;
        Task SaveSlugAsync<T>(T entity, string slug, int languageId) where T : BaseEntity;
        Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity;
        Task<UrlRecord> GetBySlugAsync(string slug);
    }

    /// <summary>Slugs of entities: lower case letters, digits and hyphens, unique across entities</summary>
    public class UrlRecordService : IUrlRecordService
    {
        private readonly IRepository<UrlRecord> _repository;

        public UrlRecordService(IRepository<UrlRecord> repository) => _repository = repository;

        public Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity
        {
            // Each run of characters outside a-z and 0-9 becomes one hyphen, so accented letters
            // are not transliterated as nopCommerce can do, and there is no length cap or
            // reserved-name check. For example, "Hello World!" gives "hello-world", and if another
            // entity holds that slug the loop tries "hello-world-2", then "hello-world-3".
            var slug = Regex.Replace((string.IsNullOrWhiteSpace(seName) ? name : seName ?? string.Empty).Trim().ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
            if (string.IsNullOrEmpty(slug) && ensureNotEmpty)
                slug = entity.Id.ToString(CultureInfo.InvariantCulture);
            var candidate = slug;
            for (var i = 2; _repository.Table.Any(r => r.Slug == candidate && !(r.EntityId == entity.Id && r.EntityName == typeof(T).Name)); i++)
                candidate = $"{slug}-{i}";
            return Task.FromResult(candidate);
        }

        public async Task SaveSlugAsync<T>(T entity, string slug, int languageId) where T : BaseEntity
        {
            // Old slugs are deleted here, while nopCommerce keeps them as inactive records so old
            // URLs still resolve.
            await _repository.DeleteAsync(r => r.EntityId == entity.Id && r.EntityName == typeof(T).Name && r.LanguageId == languageId);
            await _repository.InsertAsync(new UrlRecord { EntityId = entity.Id, EntityName = typeof(T).Name, Slug = slug, LanguageId = languageId });
        }

        /// <summary>
        /// ensureTwoPublishedLanguages is ignored, so a language slug is returned even with one
        /// published language; nopCommerce then uses the standard slug.
        /// </summary>
        public Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity
        {
            var records = _repository.Table.Where(r => r.EntityId == entity.Id && r.EntityName == typeof(T).Name).ToList();
            var record = records.FirstOrDefault(r => r.LanguageId == (languageId ?? 0))
                ?? (returnDefaultValue ? records.FirstOrDefault(r => r.LanguageId == 0) : null);
            return Task.FromResult(record?.Slug ?? string.Empty);
        }

        public Task<UrlRecord> GetBySlugAsync(string slug) => Task.FromResult(_repository.Table.FirstOrDefault(r => r.Slug == slug));
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
        Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
        DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
    }

    /// <summary>Every user sees UTC</summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        /// <summary>
        /// sourceDateTimeKind is ignored and the value is only stamped as UTC, not shifted, while
        /// nopCommerce converts it to the user's time zone.
        /// </summary>
        public Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) => Task.FromResult(DateTime.SpecifyKind(dt, DateTimeKind.Utc));
        public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Utc);
        public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
            TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);
    }
}

namespace Nop.Services.ScheduleTasks
{
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task InsertTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService : IScheduleTaskService
    {
        private readonly IRepository<ScheduleTask> _repository;

        public ScheduleTaskService(IRepository<ScheduleTask> repository) => _repository = repository;

        public Task<ScheduleTask> GetTaskByTypeAsync(string type) => Task.FromResult(_repository.Table.FirstOrDefault(t => t.Type == type));
        public Task InsertTaskAsync(ScheduleTask task) => _repository.InsertAsync(task);
        public Task DeleteTaskAsync(ScheduleTask task) => _repository.DeleteAsync(task);
    }
}
