using System;
using System.Security.Cryptography;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

/// <summary>
/// Static configuration for the IT-Recht Kanzlei legal-texts plugin.
/// </summary>
public static class ITRechtKanzleiLegalTextsDefaults
{
    #region Routes

    /// <summary>Route that receives pushes from the API</summary>
    public const string ApiRouteName = "MelveVo.ITRechtKanzleiLegalTexts.Api";

    /// <summary>Relative path of the API route</summary>
    public const string ApiPath = "itrechtkanzlei/legaltexts/api";

    /// <summary>Route that downloads the stored PDFs</summary>
    public const string PdfRouteName = "MelveVo.ITRechtKanzleiLegalTexts.Pdf";

    /// <summary>Relative path of the PDF route</summary>
    public const string PdfPath = "itrechtkanzlei/legaltexts/pdf";

    /// <summary>Route that downloads the stored PDFs (the PDF link of the topic page)</summary>
    public const string DownloadRouteName = PdfRouteName;

    /// <summary>Path of the PDF route for a text type and language, below the store URL</summary>
    public static string LegalPageUrl(string typeName, string languageCode) =>
        $"/{PdfPath}/{Uri.EscapeDataString(typeName ?? string.Empty)}/{Uri.EscapeDataString(languageCode ?? string.Empty)}";

    #endregion

    #region Schedule task

    /// <summary>Type of the maintenance schedule task</summary>
    public const string TaskType = "MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.ITRechtKanzleiLegalTextsTask";

    /// <summary>Name of the maintenance schedule task</summary>
    public const string TaskName = "IT-Recht Kanzlei Legal Texts (maintenance)";

    /// <summary>Default interval of the maintenance task, in seconds (daily)</summary>
    public const int TaskSeconds = 24 * 60 * 60;

    #endregion

    #region Request limits

    /// <summary>Maximum size of an API request, in bytes (16 MB)</summary>
    public const int MaxRequestBytes = 16777216;

    /// <summary>Maximum size of a downloaded or served PDF, in bytes (10 MB)</summary>
    public const int MaxPdfBytes = 10485760;

    /// <summary>Timeout of a PDF download, in seconds</summary>
    public const int PdfDownloadTimeoutSeconds = 30;

    /// <summary>Maximum number of attempts when downloading a PDF</summary>
    public const int PdfDownloadRetries = 2;

    /// <summary>Timeout of the self-test HTTP request, in seconds</summary>
    public const int SelfTestTimeoutSeconds = 15;

    /// <summary>Maximum number of API requests per minute per IP address</summary>
    public const int RequestsPerMinutePerIp = 60;

    /// <summary>Maximum number of failed authentications per ten minutes per IP address</summary>
    public const int FailedAuthPerTenMinutesPerIp = 10;

    /// <summary>Maximum length of the stored request text of an authenticated import</summary>
    public const int MaxLogRequestChars = 20000;

    /// <summary>Maximum length of the request text of unauthenticated requests</summary>
    public const int MaxUnauthenticatedLogRequestChars = 2000;

    /// <summary>Maximum length of text fields of the log table (reason, message, errors)</summary>
    public const int MaxLogTextChars = 2000;

    /// <summary>Length of the generated API token</summary>
    public const int ApiTokenLength = 32;

    #endregion

    #region Values

    /// <summary>Special topic ID that creates a new hidden topic on every import</summary>
    public const int TopicCreateNew = 0;

    /// <summary>Special topic ID that does not import the category</summary>
    public const int TopicDoNotImport = -1;

    /// <summary>Default list of trusted PDF hosts</summary>
    public const string DefaultAllowedPdfHosts = "it-recht-kanzlei.de";

    /// <summary>Default number of versions kept per topic</summary>
    public const int DefaultHistoryVersionsToKeep = 10;

    /// <summary>Default retention of log entries, in days</summary>
    public const int DefaultLogRetentionDays = 365;

    /// <summary>Window within which an import request is linked to its confirmation email</summary>
    public static TimeSpan EmailCorrelationWindow => TimeSpan.FromSeconds(30);

    /// <summary>nopCommerce system name of the terms-and-conditions topic</summary>
    public const string TermsTopicSystemName = "ConditionsOfUse";

    /// <summary>nopCommerce system name of the privacy topic</summary>
    public const string PrivacyTopicSystemName = "PrivacyInfo";

    /// <summary>nopCommerce system name of the right-of-withdrawal topic</summary>
    public const string WithdrawalTopicSystemName = "RightOfWithdrawal";

    /// <summary>nopCommerce system name of the imprint topic</summary>
    public const string ImprintTopicSystemName = "Imprint";

    /// <summary>Token for the terms text</summary>
    public const string TermsHtmlToken = "%LegalTexts.TermsHtml%";

    /// <summary>Token for the right-of-withdrawal text</summary>
    public const string WithdrawalHtmlToken = "%LegalTexts.WithdrawalHtml%";

    /// <summary>Token for the privacy text</summary>
    public const string PrivacyHtmlToken = "%LegalTexts.PrivacyHtml%";

    /// <summary>Token for the imprint text</summary>
    public const string ImprintHtmlToken = "%LegalTexts.ImprintHtml%";

    /// <summary>Token for the terms PDF URL</summary>
    public const string TermsPdfUrlToken = "%LegalTexts.TermsPdfUrl%";

    /// <summary>Token for the right-of-withdrawal PDF URL</summary>
    public const string WithdrawalPdfUrlToken = "%LegalTexts.WithdrawalPdfUrl%";

    /// <summary>Token for the privacy PDF URL</summary>
    public const string PrivacyPdfUrlToken = "%LegalTexts.PrivacyPdfUrl%";

    /// <summary>Folder that the confirmation-mail PDF attachments are downloaded to</summary>
    public const string EmailAttachmentFolder = "~/App_Data/MelveVo.ITRechtKanzleiLegalTexts/email/";

    #endregion

    #region Lock

    /// <summary>Maximum time the shared import/download lock is held</summary>
    public static TimeSpan ImportLockTimeout => TimeSpan.FromSeconds(30);

    #endregion

    #region Admin UI

    /// <summary>
    /// HTML attribute that marks the hidden Search card of the log page
    /// </summary>
    public const string HideLogSearchBlockAttribute = "FNSITRechtKanzleiPage.HideLogSearchBlock";

    /// <summary>Connection test: credentials and version check</summary>
    public const string TEST_ACTION_CHECK_CREDENTIALS = Api.LtiDefaults.ActionGetVersion;

    /// <summary>Connection test: account list</summary>
    public const string TEST_ACTION_GET_ACCOUNT_LIST = Api.LtiDefaults.ActionGetAccountList;

    /// <summary>Connection test: push of a sample text</summary>
    public const string TEST_ACTION_PUSH = Api.LtiDefaults.ActionPush;

    /// <summary>Log filter value of all stores and all text types</summary>
    public const string FILTER_ALL = "0";

    /// <summary>Log filter value of all results</summary>
    public const string FILTER_ALL_RESULTS = "-1";

    #endregion

    #region Token helpers

    /// <summary>Strips the trailing and leading percent signs from a token</summary>
    public static string TokenKey(string token) => token.Trim('%');

    /// <summary>
    /// Version of the plugin module
    /// </summary>
    public static string ModuleVersion => 1m.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    #endregion

    #region Routes

    /// <summary>Relative path of one of this plugin's MVC views</summary>
    public static string GetViewPath(string viewName) => PluginLog.Folder + "Views/" + viewName + ".cshtml";

    #endregion

    #region Methods

    /// <summary>Generates a random API token</summary>
    public static string GenerateToken()
    {
        var chars = new char[ApiTokenLength];
        for (var i = 0; i < chars.Length; i++)
            chars[i] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789"[
                RandomNumberGenerator.GetInt32("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789".Length)];
        return new string(chars);
    }

    /// <summary>Computes the SHA-256 hash of a rendered HTML text</summary>
    public static string GetHtmlHash(string html) =>
        Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(html ?? string.Empty))).ToLowerInvariant();

    #endregion

    #region Category and topic mapping

    /// <summary>Maps a text type to the String type used by the lti_* API</summary>
    public static string GetLtiTypeName(LegalTextType type)
    {
        return type switch
        {
            LegalTextType.Terms => "AGB",
            LegalTextType.Privacy => "Datenschutz",
            LegalTextType.Withdrawal => "Widerruf",
            _ => "Impressum"
        };
    }

    /// <summary>Maps an lti_* String type to a text type, or null when unknown</summary>
    public static LegalTextType? GetTextType(string ltiTypeName)
    {
        return (ltiTypeName ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "agb" => LegalTextType.Terms,
            "datenschutz" => LegalTextType.Privacy,
            "widerruf" => LegalTextType.Withdrawal,
            "impressum" => LegalTextType.Imprint,
            _ => null
        };
    }

    /// <summary>nopCommerce system name of the topic that stores a text type</summary>
    public static string GetTopicSystemName(LegalTextType type)
    {
        return type switch
        {
            LegalTextType.Terms => TermsTopicSystemName,
            LegalTextType.Privacy => PrivacyTopicSystemName,
            LegalTextType.Withdrawal => WithdrawalTopicSystemName,
            _ => ImprintTopicSystemName
        };
    }

    /// <summary>ID of the topic that stores a text type, from the shop settings</summary>
    public static int GetTopicId(ITRechtKanzleiLegalTextsSettings settings, LegalTextType type)
    {
        return type switch
        {
            LegalTextType.Terms => settings.TermsTopicId,
            LegalTextType.Privacy => settings.PrivacyTopicId,
            LegalTextType.Withdrawal => settings.WithdrawalTopicId,
            _ => settings.ImprintTopicId
        };
    }

    /// <summary>Sets the topic that stores a text type in the shop settings</summary>
    public static void SetTopicId(ITRechtKanzleiLegalTextsSettings settings, LegalTextType type, int topicId)
    {
        switch (type)
        {
            case LegalTextType.Terms:
                settings.TermsTopicId = topicId;
                break;
            case LegalTextType.Privacy:
                settings.PrivacyTopicId = topicId;
                break;
            case LegalTextType.Withdrawal:
                settings.WithdrawalTopicId = topicId;
                break;
            default:
                settings.ImprintTopicId = topicId;
                break;
        }
    }

    #endregion
}
