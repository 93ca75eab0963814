/*
 * Constant response texts that the legal text interface returns to the sender. The texts for
 * credentials, store, jurisdiction, language, PDF and saving faults contain positional format
 * placeholders, while the rest are fixed. Each constant is a compile-time string, so its value is
 * copied into the code that uses it.
 */
namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// Response messages of the interface. <c>{0}</c> is substituted where
    /// the message asks for it.
    /// </summary>
    public static class LtiMessages
    {
        public const string NoXml = "No XML data provided.";

        public const string ParsingError = "Error parsing xml value.";

        public const string InvalidRoot = "Error parsing xml value. The root element must be <api>.";

        /// <summary>
        /// The size in this text is fixed wording and is not derived from any limit in the code
        /// shown here.
        /// </summary>
        public const string RequestTooLarge = "The request is larger than 16 MB.";

        public const string TooManyRequests = "Too many requests. Please retry in a minute.";

        public const string NoApiVersion = "No API version has been provided.";

        public const string ApiVersionNotSupported = "The API version is not supported.";

        public const string TokenNotConfigured = "The API token has not been generated in the shop yet. Open the configuration page of the plugin in the shop administration.";

        public const string HttpsRequired = "HTTPS is required: the shop accepts legal texts over an encrypted connection only. Use the https:// address of the shop.";

        public const string MissingCredentials = "Missing authentication credentials.";

        public const string UserPasswordNotSupported = "Authentication with user name and password is not supported by this shop. Use the API token (user_auth_token).";

        public const string InvalidToken = "Invalid authentication token.";

        /// <summary>
        /// Begins with the same wording as InvalidToken and adds the retry hint.
        /// </summary>
        public const string TooManyFailedAuthentications = "Invalid authentication token. Too many failed attempts from this address, please retry later.";

        public const string LicenceExpired = "The licence of the nopCommerce plugin 'IT-Recht Kanzlei Legal Texts Integration' has expired. Please renew it at www.plugin-vendor.example.";

        public const string MissingAction = "Missing action.";

        /// <summary>
        /// {0} takes the action value that was sent.
        /// </summary>
        public const string InvalidAction = "Invalid action sent: {0}";

        /// <summary>
        /// ElementNotSet, ElementEmpty and ElementInvalid take the element name as {0}.
        /// </summary>
        public const string ElementNotSet = "{0} is not set.";

        public const string ElementEmpty = "{0} may not be empty.";

        public const string ElementInvalid = "{0} contains an invalid value.";

        public const string CredentialsOk = "Credentials OK";

        public const string NoStoreEnabled = "The interface is not enabled for any store of the shop.";

        /// <summary>
        /// {0} takes the list of accepted account ids.
        /// </summary>
        public const string InvalidAccountId = "The sales channel (user_account_id) is missing or unknown. Valid values: {0}.";

        public const string StoreDisabled = "The interface is not enabled for this store of the shop.";

        /// <summary>
        /// Two placeholders: {0} is the jurisdiction that was sent and {1} is the accepted list.
        /// </summary>
        public const string CountryNotAccepted = "The jurisdiction {0} is not accepted by this store. Accepted: {1}.";

        /// <summary>
        /// {0} is the language that was sent and {1} is the list of languages the store offers.
        /// </summary>
        public const string LanguageNotSupported = "The language {0} is not available in this store. Available languages: {1}.";

        public const string ImportSwitchedOff = "The import of this legal text type is switched off in the shop.";

        public const string Busy = "Another transfer is being processed, please retry.";

        /// <summary>
        /// CreateTopicError, SaveTopicError and SavePdfError append the failure detail as {0}.
        /// </summary>
        public const string CreateTopicError = "The page for the legal text cannot be created: {0}";

        public const string SaveTopicError = "The legal text cannot be saved: {0}";

        public const string SavePdfError = "The PDF file cannot be saved: {0}";

        public const string PdfInvalid = "Content of PDF file is invalid.";

        public const string PdfNotBase64 = "The PDF file (rechtstext_pdf) is not valid base64.";

        public const string PdfMd5Mismatch = "The MD5 hash of the PDF file does not match rechtstext_pdf_md5hash.";

        public const string PdfUrlInvalid = "The PDF URL (rechtstext_pdf_url) is not a valid https address.";

        /// <summary>
        /// {0} is the host from the URL and {1} is the allowed host list.
        /// </summary>
        public const string PdfHostNotAllowed = "The PDF host {0} is not allowed in the shop (allowed: {1}).";

        /// <summary>
        /// {0} takes the size limit in megabytes, so the caller supplies the number.
        /// </summary>
        public const string PdfTooLarge = "The PDF file is larger than {0} MB.";

        public const string PdfDownloadFailed = "The PDF file cannot be downloaded: {0}";

        /// <summary>
        /// Gives no detail to the sender; the detail goes only to the shop log.
        /// </summary>
        public const string UnknownError = "An unexpected error occurred in the shop. The details are in the log of the shop.";
    }
}
