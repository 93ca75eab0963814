namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// LtI error codes.
    /// </summary>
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
        InvalidAuthToken = 103,

        /// <summary>User has no permission for requested account</summary>
        NoAccountPermission = 110,

        /// <summary>Wrong number of access data provided (account required)</summary>
        UserApiRequestWithoutAccount = 112,

        /// <summary>Missing token for request</summary>
        MissingAuthToken = 120,

        /// <summary>Invalid document title</summary>
        InvalidDocumentTitle = 200,

        /// <summary>Invalid document type</summary>
        InvalidDocumentType = 201,

        /// <summary>Invalid document country</summary>
        InvalidDocumentCountry = 202,

        /// <summary>Invalid document language</summary>
        InvalidDocumentLanguage = 203,

        /// <summary>Maximum number of documents</summary>
        MaximumNumberOfDocuments = 210,

        /// <summary>Maximum number of reference documents</summary>
        MaximumNumberOfReferenceDocuments = 211,

        /// <summary>Invalid document PDF</summary>
        InvalidDocumentPdf = 220,

        /// <summary>PDF size limit reached</summary>
        MaximumDocumentPdfSizeReached = 221,

        /// <summary>Download of document PDF failed</summary>
        FailedDocumentPdfDownload = 230,

        /// <summary>MD5 check of document PDF failed</summary>
        FailedDocumentPdfMd5Check = 231,

        /// <summary>Creation of document PDF failed</summary>
        FailedDocumentPdfCreation = 232,

        /// <summary>Invalid document HTML</summary>
        InvalidDocumentHtml = 240,

        /// <summary>Invalid document text</summary>
        InvalidDocumentText = 250,

        /// <summary>Invalid filename</summary>
        InvalidFileName = 260,

        /// <summary>Invalid action</summary>
        InvalidAction = 301,

        /// <summary>Version mismatch (customer used outdated plugin version)</summary>
        VersionMismatch = 302,

        /// <summary>Unexpected action result</summary>
        UnexpectedActionResult = 304,

        /// <summary>Unknown error</summary>
        UnknownError = 999
    }
}
