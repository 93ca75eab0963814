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

        /// <summary>InvalidApiVersion (code of the interface protocol)</summary>
        InvalidApiVersion = 1,

        /// <summary>ValidAuthToken (code of the interface protocol)</summary>
        ValidAuthToken = 2,

        /// <summary>InvalidUserAccountId (code of the interface protocol)</summary>
        InvalidUserAccountId = 11,

        /// <summary>ParsingError (code of the interface protocol)</summary>
        ParsingError = 12,

        /// <summary>InvalidDocumentPdfFilenameBaseSuggestion (code of the interface protocol)</summary>
        InvalidDocumentPdfFilenameBaseSuggestion = 19,

        /// <summary>ShopClosed (code of the interface protocol)</summary>
        ShopClosed = 20,

        /// <summary>SaveDocumentError (code of the interface protocol)</summary>
        SaveDocumentError = 50,

        /// <summary>SavePdfError (code of the interface protocol)</summary>
        SavePdfError = 51,

        /// <summary>ConfigurationIncomplete (code of the interface protocol)</summary>
        ConfigurationIncomplete = 80,

        /// <summary>ConfigurationDocumentNotFound (code of the interface protocol)</summary>
        ConfigurationDocumentNotFound = 81,

        /// <summary>ConfigurationLanguageNotSupported (code of the interface protocol)</summary>
        ConfigurationLanguageNotSupported = 82,

        /// <summary>Unknown error</summary>
        UnknownError = 99
    }
}
