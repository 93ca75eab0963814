using System;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// Rechtstexte Manager LtI API constants.
    /// </summary>
    public static class LtiDefaults
    {
        /// <summary>XML root element in both directions</summary>
        public const string RootElement = "api";

        /// <summary>Element for API version</summary>
        public const string ApiVersion = "api_version";

        /// <summary>Element for API token</summary>
        public const string UserAuthToken = "user_auth_token";

        /// <summary>Element for LtI account username</summary>
        public const string UserUsername = "user_username";

        /// <summary>Element for LtI account password</summary>
        public const string UserPassword = "user_password";

        /// <summary>Element for LtI account ID</summary>
        public const string UserAccountId = "user_account_id";

        /// <summary>Element for action</summary>
        public const string Action = "action";

        /// <summary>Element for document type</summary>
        public const string RechtstextType = "rechtstext_type";
        public const string RechtstextTypeUcase = "rechtstext_type_ucase";
        public const string RechtstextTitle = "rechtstext_title";
        public const string RechtstextCountry = "rechtstext_country";
        public const string RechtstextLanguage = "rechtstext_language";
        public const string RechtstextLanguageIso6392b = "rechtstext_language_iso639_2b";
        public const string RechtstextPdfFilenamebaseSuggestion = "rechtstext_pdf_filenamebase_suggestion";
        public const string RechtstextPdfFilenameSuggestion = "rechtstext_pdf_filename_suggestion";
        public const string RechtstextPdfLocalizedFilenamebaseSuggestion = "rechtstext_pdf_localized_filenamebase_suggestion";
        public const string RechtstextPdfUrl = "rechtstext_pdf_url";
        public const string RechtstextPdf = "rechtstext_pdf";
        public const string RechtstextPdfMd5Hash = "rechtstext_pdf_md5hash";
        public const string RechtstextText = "rechtstext_text";
        public const string RechtstextHtml = "rechtstext_html";

        /// <summary>Element that activates test mode</summary>
        public const string MelveVoTestMode = "melvevo_test_mode";
        public const string TestModeDryRun = "dryrun";
        public const string TestModeWrite = "write";

        /// <summary>Response root and elements</summary>
        public const string ResponseRoot = "response";
        public const string Status = "status";
        public const string StatusSuccess = "success";
        public const string StatusError = "error";
        public const string MetaShopVersion = "meta_shopversion";
        public const string MetaModulVersion = "meta_modulversion";
        public const string MetaShopSystem = "meta_shopsystem";
        public const string Error = "error";
        public const string ErrorMessage = "error_message";
        public const string TargetUrl = "target_url";

        /// <summary>Account elements of a getaccountlist response</summary>
        public const string Account = "account";
        public const string AccountId = "accountid";
        public const string AccountName = "accountname";
        public const string Locales = "locales";
        public const string Locale = "locale";
        public const string Countries = "countries";
        public const string Country = "country";

        /// <summary>Shop system name reported to LtI</summary>
        public const string ShopSystem = "nopCommerce";

        /// <summary>Actions</summary>
        public const string ActionPush = "push";
        public const string ActionGetAccountList = "getaccountlist";
        public const string ActionGetVersion = "getversion";
        public const string ActionVersion = "version";
        public const string ActionRestore = "restore";

        /// <summary>Document types</summary>
        public const string TypeTerms = "agb";
        public const string TypePrivacy = "datenschutz";
        public const string TypeWithdrawal = "widerruf";
        public const string TypeImprint = "impressum";

        /// <summary>Legacy credentials check of version 1.0 LtI modules</summary>
        public const string LegacyCheckCountry = "XX";
        public const string LegacyCheckLanguage = "xx";

        /// <summary>Sample API version</summary>
        public const string SampleApiVersion = "1.0";

        /// <summary>
        /// Gets the lowest supported API version.
        /// </summary>
        public static Version MinApiVersion => new Version(1, 0);

        /// <summary>
        /// Gets the lowest API version that is no longer supported.
        /// </summary>
        public static Version MaxApiVersionExclusive => new Version(2, 0);
    }
}
