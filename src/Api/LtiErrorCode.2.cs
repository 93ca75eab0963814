using System.Diagnostics.CodeAnalysis;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// Response codes of the interface. The codes are kept stable so that the IT-Recht
    /// Kanzlei side parses the same values.
    /// </summary>
    [SuppressMessage("Design", "CA1008", Justification = "The values are part of the interface protocol.")]
    public enum LtiErrorCode
    {
        None = 0,
        InvalidApiVersion,
        ValidAuthToken,
        InvalidAuthToken,
        InvalidDocumentType,
        InvalidDocumentText,
        InvalidDocumentHtml,
        InvalidDocumentPdf,
        InvalidFileName,
        InvalidDocumentLanguage,
        InvalidAction,
        InvalidUserAccountId,
        ParsingError,
        InvalidDocumentCountry = 17,
        InvalidDocumentTitle,
        InvalidDocumentPdfFilenameBaseSuggestion,
        ShopClosed,
        SaveDocumentError = 50,
        SavePdfError,
        ConfigurationIncomplete = 80,
        ConfigurationDocumentNotFound,
        ConfigurationLanguageNotSupported,
        UnknownError = 99
    }
}
