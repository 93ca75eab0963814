using System;
using System.Globalization;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// Document data of an LtI push request.
    /// </summary>
    public class LtiPushData
    {
        /// <summary>
        /// Gets the document types accepted by LtI.
        /// </summary>
        public static string[] AllowedTypes => new[] {
            LtiDefaults.TypeImprint, LtiDefaults.TypeTerms, LtiDefaults.TypeWithdrawal, LtiDefaults.TypePrivacy
        };

        /// <summary>
        /// Gets or sets the document type (<see cref="LtiDefaults.TypeImprint"/>, <see cref="LtiDefaults.TypeTerms"/>,
        /// <see cref="LtiDefaults.TypeWithdrawal"/> or <see cref="LtiDefaults.TypePrivacy"/>).
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the document type in upper case.
        /// </summary>
        public string TypeUcase { get; set; }

        /// <summary>
        /// Gets or sets the document title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the country of the document.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets the language of the document.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the ISO 639-2b code of the document language.
        /// </summary>
        public string LanguageIso6392b { get; set; }

        /// <summary>
        /// Gets or sets the suggested filename base of the document PDF.
        /// </summary>
        public string PdfFilenameBaseSuggestion { get; set; }

        /// <summary>
        /// Gets or sets the suggested filename of the document PDF.
        /// </summary>
        public string PdfFilenameSuggestion { get; set; }

        /// <summary>
        /// Gets or sets the suggested localized filename base of the document PDF.
        /// </summary>
        public string PdfLocalizedFilenameBaseSuggestion { get; set; }

        /// <summary>
        /// Gets or sets the URL of the document PDF.
        /// </summary>
        public string PdfUrl { get; set; }

        /// <summary>
        /// Gets or sets the base64 encoded content of the document PDF.
        /// </summary>
        public string Pdf { get; set; }

        /// <summary>
        /// Gets or sets the MD5 hash of the document PDF.
        /// </summary>
        public string PdfMd5Hash { get; set; }

        /// <summary>
        /// Gets or sets the text body of the document.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the HTML body of the document.
        /// </summary>
        public string Html { get; set; }

        /// <summary>
        /// Gets the lower case document type string for comparisons.
        /// </summary>
        public string NormalizedType => (Type ?? string.Empty).Trim().ToLowerInvariant();

        /// <summary>
        /// Gets a value indicating whether the document is an imprint.
        /// </summary>
        public bool IsImprint => NormalizedType == LtiDefaults.TypeImprint;

        /// <summary>
        /// Gets a value indicating whether the request carries a document PDF (base64 or URL).
        /// </summary>
        public bool HasPdf => !string.IsNullOrWhiteSpace(Pdf) || !string.IsNullOrWhiteSpace(PdfUrl);

        /// <summary>
        /// Gets a value indicating whether the request is the legacy credentials check of
        /// version 1.0 LtI modules (country XX, language xx).
        /// </summary>
        public bool IsLegacyCredentialsCheck => Country?.Trim() == LtiDefaults.LegacyCheckCountry
            && Language?.Trim() == LtiDefaults.LegacyCheckLanguage;

        /// <summary>
        /// Gets the filename base used for storing the PDF on shop side: the localized
        /// suggestion first, otherwise the plain suggestions.
        /// </summary>
        public string PdfFileNameBase
        {
            get
            {
                var fileNameBase = !string.IsNullOrWhiteSpace(PdfLocalizedFilenameBaseSuggestion)
                    ? PdfLocalizedFilenameBaseSuggestion
                    : (!string.IsNullOrWhiteSpace(PdfFilenameBaseSuggestion)
                        ? PdfFilenameBaseSuggestion
                        : PdfFilenameSuggestion);

                return (fileNameBase ?? string.Empty).Trim();
            }
        }

        private static void ValidateElement(string elementName, string value, LtiErrorCode errorCode)
        {
            if (value == null)
            {
                throw new LtiException(errorCode, string.Format(CultureInfo.InvariantCulture,
                    LtiMessages.ElementNotSet, elementName));
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new LtiException(errorCode, string.Format(CultureInfo.InvariantCulture,
                    LtiMessages.ElementEmpty, elementName));
            }
        }

        /// <summary>
        /// Validates the document data.
        /// </summary>
        public void Validate()
        {
            ValidateElement(LtiDefaults.RechtstextType, Type, LtiErrorCode.InvalidDocumentType);
            if (Array.IndexOf(AllowedTypes, NormalizedType) < 0)
            {
                throw new LtiException(LtiErrorCode.InvalidDocumentType,
                    string.Format(CultureInfo.InvariantCulture, LtiMessages.ElementInvalid, LtiDefaults.RechtstextType));
            }

            ValidateElement(LtiDefaults.RechtstextTitle, Title, LtiErrorCode.InvalidDocumentTitle);
            ValidateElement(LtiDefaults.RechtstextLanguage, Language, LtiErrorCode.InvalidDocumentLanguage);
            ValidateElement(LtiDefaults.RechtstextLanguageIso6392b, LanguageIso6392b, LtiErrorCode.InvalidDocumentLanguage);
            ValidateElement(LtiDefaults.RechtstextCountry, Country, LtiErrorCode.InvalidDocumentCountry);
            ValidateElement(LtiDefaults.RechtstextText, Text, LtiErrorCode.InvalidDocumentText);
            ValidateElement(LtiDefaults.RechtstextHtml, Html, LtiErrorCode.InvalidDocumentHtml);

            //a PDF of any document but the imprint needs a localized filename base suggestion
            if (!IsImprint && HasPdf)
            {
                ValidateElement(LtiDefaults.RechtstextPdfLocalizedFilenamebaseSuggestion,
                    PdfLocalizedFilenameBaseSuggestion, LtiErrorCode.InvalidFileName);
            }
        }
    }
}
