namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// LtI error codes. The codes of the interface protocol are kept stable so that the IT-Recht
    /// Kanzlei side parses the same values.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1008", Justification = "The values are part of the interface protocol.")]
    public enum LtiErrorCode
    {
        /// <summary>No error</summary>
        None = 0,

        /// <summary>Request is not allowed</summary>
        RequestNotAllowed = 100,

        /// <summary>Invalid user credentials used</summary>
        InvalidUserCredentials = 101,

        /// <summary>Module is not activated (only ticket-less requests are allowed)</summary>
        ModuleInactive = 102,

        /// <summary>Invalid API token used</summary>
        InvalidAuthToken = 3,

        /// <summary>User has no permission for requested account</summary>
        NoAccountPermission = 110,

        /// <summary>Wrong number of access data provided (account required)</summary>
        UserApiRequestWithoutAccount = 112,

        /// <summary>Missing token for request</summary>
        MissingAuthToken = 120,

        /// <summary>Invalid document title</summary>
        InvalidDocumentTitle = 18,

        /// <summary>Invalid document type</summary>
        InvalidDocumentType = 4,

        /// <summary>Invalid document country</summary>
        InvalidDocumentCountry = 17,

        /// <summary>Invalid document language</summary>
        InvalidDocumentLanguage = 9,

        /// <summary>Maximum number of documents</summary>
        MaximumNumberOfDocuments = 210,

        /// <summary>Maximum number of reference documents</summary>
        MaximumNumberOfReferenceDocuments = 211,

        /// <summary>Invalid document PDF</summary>
        InvalidDocumentPdf = 7,

        /// <summary>PDF size limit reached</summary>
        MaximumDocumentPdfSizeReached = 221,

        /// <summary>Download of document PDF failed</summary>
        FailedDocumentPdfDownload = 230,

        /// <summary>MD5 check of document PDF failed</summary>
        FailedDocumentPdfMd5Check = 231,

        /// <summary>Creation of document PDF failed</summary>
        FailedDocumentPdfCreation = 232,

        /// <summary>Invalid document HTML</summary>
        InvalidDocumentHtml = 6,

        /// <summary>Invalid document text</summary>
        InvalidDocumentText = 5,

        /// <summary>Invalid filename</summary>
        InvalidFileName = 8,

        /// <summary>Invalid action</summary>
        InvalidAction = 10,

        /// <summary>Version mismatch (customer used outdated plugin version)</summary>
        VersionMismatch = 302,

        /// <summary>Unexpected action result</summary>
        UnexpectedActionResult = 304,

        /// <summary>Invalid or unsupported API version</summary>
        InvalidApiVersion = 1,

        /// <summary>Credentials valid (legacy credentials check)</summary>
        ValidAuthToken = 2,

        /// <summary>Invalid or unknown account ID</summary>
        InvalidUserAccountId = 11,

        /// <summary>The XML cannot be parsed</summary>
        ParsingError = 12,

        /// <summary>Invalid PDF filename base suggestion</summary>
        InvalidDocumentPdfFilenameBaseSuggestion = 19,

        /// <summary>The shop is closed</summary>
        ShopClosed = 20,

        /// <summary>The document cannot be saved</summary>
        SaveDocumentError = 50,

        /// <summary>The PDF cannot be saved</summary>
        SavePdfError = 51,

        /// <summary>The configuration of the shop is incomplete</summary>
        ConfigurationIncomplete = 80,

        /// <summary>The page of the document is not found in the shop</summary>
        ConfigurationDocumentNotFound = 81,

        /// <summary>The language is not supported by the shop</summary>
        ConfigurationLanguageNotSupported = 82,

        /// <summary>Unknown error</summary>
        UnknownError = 99
    }
}
