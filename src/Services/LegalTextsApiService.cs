/*
 * Processes one XML request of the legal-texts protocol and always returns response XML, writing a
 * log entry for almost every call. ProcessAsync parses the request, checks the API version,
 * configuration, HTTPS, token and licence in a fixed order, and then dispatches to getversion, the
 * account list or PushAsync. PushAsync picks the store, checks country and language, and hands
 * over to the import service. An LtiException becomes an error response with its own code, and any
 * other exception becomes a generic error. Failed token checks feed the shared rate limiter, and
 * RejectAsync builds error responses for requests refused before parsing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Logger;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services
{
    public class LegalTextsApiService : ILegalTextsApiService
    {
        private readonly ZENDATRALogger _zendatraLogger;
        private readonly ILegalTextImportService _importService;
        private readonly ILegalTextLogService _logService;
        private readonly ILegalTextService _legalTextService;
        private readonly ILogger _logger;
        private readonly ISettingService _settingService;
        private readonly IStoreService _storeService;
        private readonly LegalTextsRateLimiter _rateLimiter;
        private readonly TestDataPlugin _testDataPlugin;
        public LegalTextsApiService(
            ZENDATRALogger zendatraLogger,
            ILegalTextImportService importService,
            ILegalTextLogService logService,
            ILegalTextService legalTextService,
            ILogger logger,
            ISettingService settingService,
            IStoreService storeService,
            LegalTextsRateLimiter rateLimiter,
            TestDataPlugin testDataPlugin)
        {
            _zendatraLogger = zendatraLogger;
            _importService = importService;
            _logService = logService;
            _legalTextService = legalTextService;
            _logger = logger;
            _settingService = settingService;
            _storeService = storeService;
            _rateLimiter = rateLimiter;
            _testDataPlugin = testDataPlugin;
        }

        /// <summary>
        /// A bare major number gets ".0" appended, e.g. "1" becomes "1.0", because Version.TryParse
        /// needs at least two parts. The version must lie between MinApiVersion (inclusive) and
        /// MaxApiVersionExclusive. The caller has already refused a blank value.
        /// </summary>
        private static bool IsSupportedApiVersion(string apiVersion)
        {
            var text = apiVersion.Trim();
            if (!text.Contains('.'))
            {
                text += ".0";
            }

            if (!Version.TryParse(text, out var version))
            {
                return false;
            }

            return version >= LtiDefaults.MinApiVersion && version < LtiDefaults.MaxApiVersionExclusive;
        }

        /// <summary>
        /// Null is compared as empty. For inputs of equal length, FixedTimeEquals takes the same
        /// time however many bytes agree.
        /// </summary>
        private static bool TokensEqual(string left, string right)
        {
            var leftBytes = Encoding.UTF8.GetBytes(left ?? string.Empty);
            var rightBytes = Encoding.UTF8.GetBytes(right ?? string.Empty);
            return CryptographicOperations.FixedTimeEquals(leftBytes, rightBytes);
        }

        /// <summary>
        /// Splits on commas, semicolons, spaces and line breaks, uppercases each entry and drops
        /// duplicates; e.g. "de, at;DE" gives DE and AT. Null gives an empty list, which PushAsync
        /// treats as no restriction.
        /// </summary>
        public static IList<string> ParseCountries(string countries)
        {
            return (countries ?? string.Empty)
                .Split(new[] { ',', ';', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(country => country.Trim().ToUpperInvariant())
                .Where(country => country.Length > 0)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Loads each store's settings in turn and keeps, in the given order, the stores whose
        /// settings are enabled.
        /// </summary>
        private async Task<IList<(Store Store, ITRechtKanzleiLegalTextsSettings Settings)>> GetEnabledStoresAsync(IList<Store> stores)
        {
            var result = new List<(Store Store, ITRechtKanzleiLegalTextsSettings Settings)>();
            foreach (var store in stores)
            {
                var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(storeId: store.Id).ConfigureAwait(false);
                if (settings.Enabled)
                {
                    result.Add((store, settings));
                }
            }

            return result;
        }

        private async Task<LtiResponse> GetAccountsAsync(LegalTextLog logItem)
        {
            var stores = await _storeService.GetAllStoresAsync().ConfigureAwait(false);
            var enabledStores = await GetEnabledStoresAsync(stores).ConfigureAwait(false);
            if (!enabledStores.Any())
            {
                throw new LtiException(LtiErrorCode.ConfigurationIncomplete, "No account is configured.");
            }

            var accounts = new List<LtiAccount>();
            foreach (var (store, settings) in enabledStores)
            {
                // With a single store, id and name are empty strings. With several stores, the
                // store id is the account id, and PushAsync later parses it back from AccountId.
                var account = new LtiAccount
                {
                    AccountId = stores.Count == 1 ? string.Empty : store.Id.ToString(CultureInfo.InvariantCulture),
                    AccountName = stores.Count == 1 ? string.Empty : $"{store.Name} {store.Url}"
                };

                // Locales are the stores' SEO codes, trimmed and lowercased, without blanks or
                // duplicates.
                var languages = await _importService.GetStoreLanguagesAsync(store.Id).ConfigureAwait(false);
                foreach (var locale in languages
                    .Select(language => (language.UniqueSeoCode ?? string.Empty).Trim().ToLowerInvariant())
                    .Where(code => code.Length > 0)
                    .Distinct())
                {
                    account.Locales.Add(locale);
                }

                foreach (var country in ParseCountries(settings.AllowedCountries))
                {
                    account.Countries.Add(country);
                }

                accounts.Add(account);
            }

            // The log message lists each account id with its locales; e.g. accounts 1 (de, en) and
            // 2 (de) give "2 accounts1:de,en; 2:de;".
            logItem.Message = $"{accounts.Count} accounts{string.Join(" ", accounts.Select(account => $"{account.AccountId}:{string.Join(",", account.Locales)};"))}";
            return LtiResponse.AccountList(accounts);
        }

        /// <summary>
        /// Stores the request text through LtiXmlParser.Sanitize with limits derived from
        /// maxRequestChars, which is smaller for callers that did not authenticate. Every failure
        /// here is swallowed, so logging never changes the response.
        /// </summary>
        private async Task WriteLogAsync(LegalTextLog logItem, string requestXml, string responseXml, bool debug, LegalTextImportResult importResult, int maxRequestChars)
        {
            try
            {
                logItem.Request = LtiXmlParser.Sanitize(requestXml, Math.Min(2000, maxRequestChars), maxRequestChars);
                logItem.Response = responseXml;
                var inserted = await _logService.InsertAsync(logItem).ConfigureAwait(false);
                // History rows are linked only after a successful insert, because the new
                // logItem.Id is needed for them.
                if (inserted && importResult?.HistoryIds.Any() == true)
                {
                    await _legalTextService.SetHistoryLogIdAsync(importResult.HistoryIds, logItem.Id).ConfigureAwait(false);
                }

                if (debug)
                {
                    await _zendatraLogger.LogMessageAsync($"Ip Address: {logItem.IpAddress} Duration: {logItem.DurationMs} ms Request size: {logItem.RequestBytes} {Environment.NewLine}{logItem.Request}{Environment.NewLine}Response {Environment.NewLine}{responseXml}").ConfigureAwait(false);
                }
            }
            catch
            {
            }
        }

        public virtual async Task<string> ProcessAsync(string xml, string ipAddress, bool isHttps, int requestBytes)
        {
            var stopwatch = Stopwatch.StartNew();
            // The log item is filled step by step as the request is understood, so even a request
            // that fails early is logged with what was known by then.
            var logItem = new LegalTextLog
            {
                CreatedOnUtc = DateTime.UtcNow,
                IpAddress = ipAddress,
                RequestBytes = requestBytes,
                Action = string.Empty
            };

            ITRechtKanzleiLegalTextsSettings settings = null;
            LegalTextImportResult importResult = null;
            LtiResponse resp;
            var authenticated = false;
            var writeLog = true;
            try
            {
                // The settings of store 0 hold the token, the HTTPS rule and the debug flag for
                // the whole endpoint; PushAsync loads the per-store settings later.
                settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(0).ConfigureAwait(false);
                LtiRequest request = LtiXmlParser.Parse(xml);
                logItem.Action = request.Action ?? string.Empty;
                logItem.IsTest = request.IsTest;
                // A type name that GetTextType does not know is logged as 0.
                logItem.TextTypeId = (int?)ITRechtKanzleiLegalTextsDefaults.GetTextType(request.Push.Type) ?? 0;
                logItem.LanguageCode = request.Push.Language;
                logItem.CountryCode = request.Push.Country;
                logItem.Title = request.Push.Title;
                if (string.IsNullOrWhiteSpace(request.ApiVersion))
                {
                    throw new LtiException(LtiErrorCode.InvalidApiVersion, "ApiVersion is required.");
                }

                if (!IsSupportedApiVersion(request.ApiVersion))
                {
                    throw new LtiException(LtiErrorCode.InvalidApiVersion, "This protocol version is not supported.");
                }

                // Without a configured token, every request fails here, before any token
                // comparison.
                if (string.IsNullOrWhiteSpace(settings.ApiToken))
                {
                    throw new LtiException(LtiErrorCode.ConfigurationIncomplete, "Connector is not configured.");
                }

                if (settings.RequireHttps && !isHttps)
                {
                    throw new LtiException(LtiErrorCode.UnknownError, "HTTPS is required.");
                }

                // A request that has only a user name and password gets its own message, but it is
                // refused in the same way.
                if (string.IsNullOrEmpty(request.Token))
                {
                    throw new LtiException(LtiErrorCode.InvalidAuthToken, request.HasUserPass ? "Legacy credentials are not supported." : "Authentication token is missing.");
                }

                // A blocked IP is refused before its token is compared, and this refusal is not
                // logged.
                if (_rateLimiter.IsAuthenticationBlocked(ipAddress))
                {
                    writeLog = false;
                    throw new LtiException(LtiErrorCode.InvalidAuthToken, "Too many failed authentication attempts.");
                }

                // The stored token is trimmed, but the request token is not. Each mismatch counts
                // towards the IP block checked above.
                if (!TokensEqual(request.Token, settings.ApiToken.Trim()))
                {
                    _rateLimiter.RegisterFailedAuthentication(ipAddress);
                    throw new LtiException(LtiErrorCode.InvalidAuthToken, "Authentication token is invalid.");
                }

                // From here on, the longer request limit for the log applies.
                authenticated = true;
                var licenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
                // An expired licence or expired trial refuses every authenticated action with
                // ConfigurationIncomplete; any other status passes.
                if (licenseStatus == LicenseStatus.Expired
                    || licenseStatus == LicenseStatus.TrialExpired)
                {
                    throw new LtiException(LtiErrorCode.ConfigurationIncomplete, "Your license has expired. For license purchases and questions, please contact the software provider at support@vendor.example");
                }

                // A null or empty action gets InvalidAction, and an unknown action gets the same
                // code with its name in the message.
                switch (request.Action)
                {
                    case null:
                    case "":
                        throw new LtiException(LtiErrorCode.InvalidAction, "Action is required.");
                    case LtiDefaults.ActionGetVersion:
                        logItem.Message = $"Plugin Version: {LtiDefaults.SampleApiVersion}, Module Version: {ITRechtKanzleiLegalTextsDefaults.ModuleVersion}";
                        resp = LtiResponse.Success();
                        break;
                    case LtiDefaults.ActionGetAccountList:
                        resp = await GetAccountsAsync(logItem).ConfigureAwait(false);
                        break;
                    case LtiDefaults.ActionPush:
                        (resp, importResult) = await PushAsync(request, logItem).ConfigureAwait(false);
                        break;
                    default:
                        throw new LtiException(LtiErrorCode.InvalidAction, $"Unsupported action '{request.Action}'.");
                }
            }
            catch (LtiException ex)
            {
                // Protocol errors keep their code and message. The type and message of the inner
                // exception go only to the log, not to the response.
                resp = LtiResponse.Error(ex.ErrorCode, ex.Message);
                logItem.Message = ex.Message + (ex.InnerException == null ? string.Empty : $" inner: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
            }
            catch (Exception ex)
            {
                // An unexpected exception shows no details to the caller. Its details go to the
                // log item and the system log, and a failure of the system log itself is ignored.
                resp = LtiResponse.Error(LtiErrorCode.UnknownError, "Unhandled error.");
                logItem.Message = $"Unhandled error. {ex.GetType().Name}: {ex.Message}";
                try
                {
                    await _logger.ErrorAsync(PluginLog.SystemName + " Unhandled legal texts API error: " + ex.Message, ex).ConfigureAwait(false);
                }
                catch
                {
                }
            }

            // The response is serialised once, and the same text is both logged and returned.
            var responseXml = resp.ToXml(NopVersion.FULL_VERSION, ITRechtKanzleiLegalTextsDefaults.ModuleVersion);
            logItem.Success = resp.IsSuccess;
            logItem.ErrorCode = (int)resp.ErrorCode;
            // A success logs the import result, or Info when there is none, as for getversion and
            // the account list. An error logs Error, except ValidAuthToken, which PushAsync throws
            // for the old credentials check and which is logged as Info.
            logItem.Result = resp.IsSuccess ? (importResult?.Result ?? LegalTextLogResult.Info) : (resp.ErrorCode == LtiErrorCode.ValidAuthToken ? LegalTextLogResult.Info : LegalTextLogResult.Error);
            // The value is clamped so that a duration beyond the int range cannot overflow the
            // cast.
            logItem.DurationMs = (int)Math.Min(int.MaxValue, stopwatch.ElapsedMilliseconds);
            if (writeLog)
            {
                // Debug output follows the setting of store 0; settings is null only when loading
                // them threw.
                await WriteLogAsync(logItem, xml, responseXml, settings?.showDebugInfo ?? false, importResult, authenticated ? ITRechtKanzleiLegalTextsDefaults.MaxLogRequestChars : ITRechtKanzleiLegalTextsDefaults.MaxUnauthenticatedLogRequestChars).ConfigureAwait(false);
            }

            return responseXml;
        }

        private async Task<(LtiResponse Response, LegalTextImportResult Result)> PushAsync(LtiRequest request, LegalTextLog logItem)
        {
            LtiPushData push = request.Push;
            // Validate runs before any store lookup. A push that is only the old credentials check
            // then ends with ValidAuthToken.
            push.Validate();
            if (push.IsLegacyCredentialsCheck)
            {
                throw new LtiException(LtiErrorCode.ValidAuthToken, "Connector deployed. Credentials are no longer checked by user name and password. Please check the configuration and send the new API token.");
            }

            IList<Store> stores = await _storeService.GetAllStoresAsync().ConfigureAwait(false);
            Store store;
            // With a single store, AccountId is ignored. With several stores, AccountId must be an
            // existing store id; otherwise the error lists the ids of the enabled stores.
            if (stores.Count == 1)
            {
                store = stores[0];
            }
            else
            {
                if (!int.TryParse(request.AccountId, NumberStyles.Integer, CultureInfo.InvariantCulture, out int storeId))
                {
                    store = null;
                }
                else
                {
                    store = stores.FirstOrDefault(item => item.Id == storeId);
                }

                if (store == null)
                {
                    IList<(Store Store, ITRechtKanzleiLegalTextsSettings Settings)> enabledStores = await GetEnabledStoresAsync(stores).ConfigureAwait(false);
                    var accounts = enabledStores.Select(item => item.Store.Id.ToString(CultureInfo.InvariantCulture));
                    throw new LtiException(LtiErrorCode.InvalidUserAccountId, $"No account is configured for this id. Available accounts: {string.Join(", ", accounts)}.");
                }
            }

            logItem.StoreId = store.Id;
            ITRechtKanzleiLegalTextsSettings settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(store.Id).ConfigureAwait(false);
            // From here on, the chosen store's own settings apply, not the store-0 settings used
            // for authentication.
            if (!settings.Enabled)
            {
                throw new LtiException(LtiErrorCode.ConfigurationIncomplete, "Connector is not configured for this account.");
            }

            IList<string> countries = ParseCountries(settings.AllowedCountries);
            // An empty list accepts every country. Otherwise the trimmed, uppercased country of
            // the push must be in the list, e.g. "de " matches "DE".
            if (countries.Any() && !countries.Contains(push.Country.Trim().ToUpperInvariant()))
            {
                throw new LtiException(LtiErrorCode.InvalidDocumentCountry, $"Country '{push.Country.Trim().ToUpperInvariant()}' is not assigned to this account. Available countries: {string.Join(", ", countries)}.");
            }

            Nop.Core.Domain.Localization.Language language = await _importService.MatchLanguageAsync(push.Language, store.Id).ConfigureAwait(false);
            // MatchLanguageAsync returned no language of the store for the push language, so the
            // error lists the store's codes in lowercase.
            if (language == null)
            {
                IList<Nop.Core.Domain.Localization.Language> storeLanguages = await _importService.GetStoreLanguagesAsync(store.Id).ConfigureAwait(false);
                IEnumerable<string> codes = storeLanguages.Select(item => (item.UniqueSeoCode ?? string.Empty).ToLowerInvariant()).Distinct();
                throw new LtiException(LtiErrorCode.ConfigurationLanguageNotSupported, $"Language '{push.Language.Trim()}' is not a valid language for this connector. Available languages: {string.Join(", ", codes)}.");
            }

            // Whether this is a dry run comes from the request. The import result is returned as
            // well, so ProcessAsync can log its Result and link its history ids.
            LegalTextImportResult importResult = await _importService.ImportAsync(push, store, language, settings, request.IsDryRun).ConfigureAwait(false);
            logItem.TopicId = importResult.TopicId;
            logItem.Message = importResult.Result + " Topic '" + importResult.TopicId + "' for language " + language.UniqueSeoCode + ", " + importResult.TargetUrl + ". "
                + (importResult.Warnings.Any() ? " " + string.Join(" ", importResult.Warnings) : string.Empty);
            return (LtiResponse.Push(importResult.TargetUrl), importResult);
        }

        /// <summary>
        /// Builds an error response without parsing anything. When writeLog is set, it logs an
        /// empty request using the debug flag of store 0 and the limit for callers that did not
        /// authenticate.
        /// </summary>
        public virtual async Task<string> RejectAsync(LtiErrorCode errorCode, string message, string ipAddress, int requestBytes, bool writeLog)
        {
            var responseXml = LtiResponse.Error(errorCode, message).ToXml(NopVersion.FULL_VERSION, ITRechtKanzleiLegalTextsDefaults.ModuleVersion);
            if (!writeLog)
            {
                return responseXml;
            }

            ITRechtKanzleiLegalTextsSettings settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(0).ConfigureAwait(false);
            await WriteLogAsync(new LegalTextLog
            {
                CreatedOnUtc = DateTime.UtcNow,
                IpAddress = ipAddress,
                RequestBytes = requestBytes,
                Action = string.Empty,
                Result = LegalTextLogResult.Error,
                ErrorCode = (int)errorCode,
                Message = message
            }, string.Empty, responseXml, settings.showDebugInfo, null, ITRechtKanzleiLegalTextsDefaults.MaxUnauthenticatedLogRequestChars).ConfigureAwait(false);
            return responseXml;
        }

        /// <summary>
        /// Returns a message only for an expired licence or expired trial, preferring the message
        /// from TestDataPlugin and falling back to a fixed text. Null means the licence allows use.
        /// </summary>
        public virtual async Task<string> CheckLicenseAsync()
        {
            var licenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
            if (licenseStatus == LicenseStatus.Expired
                    || licenseStatus == LicenseStatus.TrialExpired)
            {
                var message = await _testDataPlugin.GetMessageAboutLicenceAsync();
                return string.IsNullOrWhiteSpace(message) ? "Your license has expired. For license purchases and questions, please contact the software provider at support@vendor.example" : message;
            }
            else
            {
                return null;
            }
        }
    }
}
