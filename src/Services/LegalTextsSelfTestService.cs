using System.Globalization;
using System.Xml.Linq;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

/// <summary>
/// Builds and executes single XML requests against the plugin's own push endpoint for the connection test
/// (getversion / getaccountlist / push of one type, with a sample PDF for non-imprint types).
/// </summary>
public class LegalTextsSelfTestService
{
    /// <summary>Language service loading the language used for the sample data.</summary>
    private readonly ILanguageService _languageService;

    /// <summary>Setting service loading the plugin configuration for the sample data.</summary>
    private readonly ISettingService _settingService;

    /// <summary>HTTP client used to send the request to the plugin's own endpoint.</summary>
    private readonly LegalTextsHttpClient _httpClient;

    /// <summary>Service generating the sample PDF attached to push requests.</summary>
    private readonly LegalTextsPdfService _pdfService;

    /// <summary>
    /// Creates the service and injects its dependencies.
    /// </summary>
    /// <param name="languageService">Language service.</param>
    /// <param name="settingService">Setting service.</param>
    /// <param name="httpClient">HTTP client of the plugin.</param>
    /// <param name="pdfService">PDF helper of the plugin.</param>
    public LegalTextsSelfTestService(
        ILanguageService languageService,
        ISettingService settingService,
        LegalTextsHttpClient httpClient,
        LegalTextsPdfService pdfService)
    {
        _languageService = languageService;
        _settingService = settingService;
        _httpClient = httpClient;
        _pdfService = pdfService;
    }

    /// <summary>Builds the absolute URL of the plugin's push endpoint for the given store.</summary>
    /// <param name="store">Store whose public URL hosts the endpoint.</param>
    /// <returns>The endpoint URL with a trimmed trailing slash.</returns>
    public static string GetEndpointUrl(Store store)
    {
        return (store?.Url ?? string.Empty).TrimEnd('/') + "/" + ITRechtKanzleiLegalTextsDefaults.ApiPath;
    }

    /// <summary>
    /// Builds the sample request context and issues one request against the own push endpoint.
    /// </summary>
    /// <param name="store">Current store (provides the endpoint URL and the store id).</param>
    /// <param name="action">Test action: <c>getversion</c>, <c>getaccountlist</c> or <c>push</c>.</param>
    /// <param name="type">Document type used for <c>push</c>.</param>
    /// <param name="languageId">nopCommerce language whose code labels the sample metadata.</param>
    /// <param name="write">Write flag passed on to the sample <c>push</c> request.</param>
    /// <returns>The success flag and code reported by the endpoint (null/0 on failure), a message and the raw response body.</returns>
    public virtual async Task<(bool? Success, int Code, string Message, string ResponseBody)> SendAsync(
        Store store,
        string action,
        LegalTextType type,
        int languageId,
        bool write)
    {
        // The store configuration supplies the target countries, the global one the token
        var storeSettings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(store.Id);
        var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(0);
        var apiToken = settings.ApiToken;

        var endpoint = GetEndpointUrl(store);

        // TLS guard of the plugin target (the endpoint is built from the store URL and the configuration)
        if (settings.RequireHttps && !endpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return (null, 0, endpoint + " requires HTTPS in the IT-Recht-Kanzlei Legal Texts configuration.", null);
        }

        var storeId = store.Id.ToString(CultureInfo.InvariantCulture);

        string requestBody;

        // Push requests carry the full sample metadata
        if (action == LtiDefaults.ActionPush)
        {
            // The sample metadata uses one of the plugin's supported languages
            var language = await _languageService.GetLanguageByIdAsync(languageId)
                ?? (await _languageService.GetAllLanguagesAsync(storeId: store.Id)).FirstOrDefault();

            // The ISO code labels the sample texts, with a neutral placeholder as last resort
            var isoCode = language?.UniqueSeoCode ?? "xx";

            // A configured target country wins, else the plugin language supplies the country
            var countryIso = LegalTextsApiService.ParseCountries(storeSettings.AllowedCountries).FirstOrDefault();
            if (string.IsNullOrEmpty(countryIso))
            {
                var culture = language?.LanguageCulture ?? string.Empty;
                countryIso = culture.Length >= 5 ? culture[^2..] : "DE";
            }

            var ltiType = ITRechtKanzleiLegalTextsDefaults.GetLtiTypeName(type);

            // Every type except the imprint gets a small generated demo document
            byte[] pdf = null;

            if (type != LegalTextType.Imprint)
                pdf = _pdfService.CreateSamplePdf($"IT-Recht Kanzlei Test - {ltiType} {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");

            // Metadata pre-filled with sample values
            requestBody = LtiSampleXml.BuildPush(apiToken, storeId, ltiType, isoCode, countryIso, pdf, write);
        }
        else
        {
            // The getversion and getaccountlist test requests carry only token, action and store
            requestBody = LtiSampleXml.BuildSimple(apiToken, action, storeId);
        }

        var (statusCode, body, redirectUrl, error) = await _httpClient.PostXmlAsync(endpoint, requestBody, ITRechtKanzleiLegalTextsDefaults.SelfTestTimeoutSeconds);

        // A failed transport is reported without a body as result
        if (!string.IsNullOrEmpty(error))
            return (null, 0, endpoint + $" request failed with X-Error: {error}", null);

        // An HTTP error or redirect is reported together with the raw response body
        if (statusCode is < 200 or >= 300)
            return (null, 0, $"{endpoint} answered with HTTP status {statusCode}" + (string.IsNullOrEmpty(redirectUrl) ? "." : $" and a redirect to '{redirectUrl}'."), body);

        try
        {
            // The endpoint's XML answer supplies status, code and message
            var root = XDocument.Parse(body ?? string.Empty).Root;
            var status = root?.Element(LtiDefaults.Status)?.Value;
            var code = int.TryParse(root?.Element(LtiDefaults.Error)?.Value, out var parsedCode) ? parsedCode : 0;
            var message = root?.Element(LtiDefaults.ErrorMessage)?.Value ?? root?.Element("message")?.Value ?? string.Empty;

            return (status == LtiDefaults.StatusSuccess, code, message, body);
        }
        catch
        {
            var text = body ?? string.Empty;

            return (null, 0, $"{endpoint} answered with HTTP status {statusCode} and no valid XML: {(text.Length > 200 ? text[..200] : text)}", body);
        }
    }
}
