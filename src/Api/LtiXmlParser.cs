/*
 * Turns the raw XML body of a legal text transfer into an LtiRequest, and makes a redacted copy of
 * such a body for logging. Both paths load the text through LoadDocument, so they share one set of
 * reader limits. Parse reports each failure as an LtiException with ParsingError, and it reads
 * only direct children of the root. Sanitize catches every exception: it edits a parsed copy, or,
 * if parsing fails, redacts a shortened raw string with regexes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    public static class LtiXmlParser
    {
        /// <summary>
        /// Used only by the fallback in Sanitize. The two-second timeout makes a slow match throw,
        /// and the inner catch there turns that into a fixed result.
        /// </summary>
        private static readonly Regex ElementRedactionRegex = new Regex("", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline, TimeSpan.FromSeconds(2));

        private static readonly Regex ValueRedactionRegex = new Regex("", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(2));

        /// <summary>
        /// Trims whitespace, then a leading byte order mark, then whitespace again, because an XML
        /// declaration must come first in the document. Because DTDs are prohibited, a DOCTYPE
        /// makes loading throw. Input longer than 67108864 characters (64 × 1024 × 1024) is
        /// rejected.
        /// </summary>
        private static XDocument LoadDocument(string xml)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = 67108864L,
                IgnoreProcessingInstructions = true,
                IgnoreComments = true
            };
            using var stringReader = new StringReader(xml.Trim().TrimStart('\uFEFF').TrimStart());
            using var reader = XmlReader.Create(stringReader, settings);
            return XDocument.Load(reader, LoadOptions.None);
        }

        /// <summary>
        /// Returns null when the direct child is absent. For a child that is present, Value joins
        /// all of its descendant text.
        /// </summary>
        private static string GetValue(XElement parent, string name)
        {
            return parent.Element(name)?.Value;
        }

        private static string GetTrimmedValue(XElement parent, string name)
        {
            return GetValue(parent, name)?.Trim();
        }

        public static LtiRequest Parse(string xml)
        {
            // A null, empty or whitespace-only body is reported before any parsing is attempted.
            if (string.IsNullOrWhiteSpace(xml))
                throw new LtiException(LtiErrorCode.ParsingError, LtiMessages.NoXml, null);

            XDocument document;
            try
            {
                document = LoadDocument(xml);
            }
            catch (Exception ex)
            {
                // Any reader or XML error becomes a ParsingError, and the original exception is
                // kept as the inner exception.
                throw new LtiException(LtiErrorCode.ParsingError, LtiMessages.ParsingError, ex);
            }

            var root = document.Root;
            // Only the local name is compared, and the comparison is ordinal, so a root in any
            // namespace with the right name is accepted.
            if (root == null || !string.Equals(root.Name.LocalName, LtiDefaults.RootElement, StringComparison.Ordinal))
                throw new LtiException(LtiErrorCode.ParsingError, LtiMessages.InvalidRoot, null);

            var userName = GetTrimmedValue(root, LtiDefaults.UserUsername);
            // The password is left untrimmed and is only tested for being non-empty. It is not
            // stored on the request.
            var password = GetValue(root, LtiDefaults.UserPassword);

            var request = new LtiRequest
            {
                ApiVersion = GetTrimmedValue(root, LtiDefaults.ApiVersion),
                Token = GetTrimmedValue(root, LtiDefaults.UserAuthToken)
            };
            // True only when both the user name and the password are present and non-empty.
            request.HasUserPass = !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
            // Lowercased, so "Push" and "push" give the same Action.
            request.Action = GetTrimmedValue(root, LtiDefaults.Action)?.ToLowerInvariant();
            request.AccountId = GetTrimmedValue(root, LtiDefaults.UserAccountId);

            // Three outcomes. The lowercased value equal to TestModeWrite selects write mode. An
            // absent or empty value leaves TestMode null. Any other value, even an unrecognised
            // one such as "foo", selects dry run.
            var mode = GetTrimmedValue(root, LtiDefaults.MelveVoTestMode)?.ToLowerInvariant();
            if (mode == LtiDefaults.TestModeWrite)
                request.TestMode = LtiDefaults.TestModeWrite;
            else if (string.IsNullOrEmpty(mode))
                request.TestMode = null;
            else
                request.TestMode = LtiDefaults.TestModeDryRun;

            // Pdf, Text and Html are kept exactly as sent, while every other field is trimmed.
            request.Push = new LtiPushData
            {
                Type = GetTrimmedValue(root, LtiDefaults.RechtstextType),
                TypeUcase = GetTrimmedValue(root, LtiDefaults.RechtstextTypeUcase),
                Title = GetTrimmedValue(root, LtiDefaults.RechtstextTitle),
                Country = GetTrimmedValue(root, LtiDefaults.RechtstextCountry),
                Language = GetTrimmedValue(root, LtiDefaults.RechtstextLanguage),
                LanguageIso6392b = GetTrimmedValue(root, LtiDefaults.RechtstextLanguageIso6392b),
                PdfFilenameBaseSuggestion = GetTrimmedValue(root, LtiDefaults.RechtstextPdfFilenamebaseSuggestion),
                PdfFilenameSuggestion = GetTrimmedValue(root, LtiDefaults.RechtstextPdfFilenameSuggestion),
                PdfLocalizedFilenameBaseSuggestion = GetTrimmedValue(root, LtiDefaults.RechtstextPdfLocalizedFilenamebaseSuggestion),
                PdfUrl = GetTrimmedValue(root, LtiDefaults.RechtstextPdfUrl),
                Pdf = GetValue(root, LtiDefaults.RechtstextPdf),
                PdfMd5Hash = GetTrimmedValue(root, LtiDefaults.RechtstextPdfMd5Hash),
                Text = GetValue(root, LtiDefaults.RechtstextText),
                Html = GetValue(root, LtiDefaults.RechtstextHtml)
            };
            return request;
        }

        /// <summary>
        /// Returns a copy of the body that is fit for a log. Credentials are cleared, the base64
        /// PDF is replaced by its length, long texts are cut, and the whole result is limited to
        /// maxLength.
        /// </summary>
        public static string Sanitize(string xml, int maxTextLength, int maxLength)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;

            try
            {
                var document = LoadDocument(xml);
                var root = document.Root;
                if (root != null)
                {
                    // The element list is built once, before any edits, so that changing values
                    // does not disturb the enumeration.
                    var elements = root.DescendantsAndSelf().ToList();

                    // Credential elements without child elements get their text overwritten.
                    foreach (var element in elements.Where(element => !element.HasElements && (element.Name.LocalName == LtiDefaults.UserAuthToken || element.Name.LocalName == LtiDefaults.UserPassword)))
                    {
                        if (!string.IsNullOrEmpty(element.Value))
                            element.Value = "";
                    }

                    // Credential elements that do have child elements have all their children
                    // replaced, so no nested text survives.
                    foreach (var element in elements.Where(element => element.HasElements && (element.Name.LocalName == LtiDefaults.UserAuthToken || element.Name.LocalName == LtiDefaults.UserPassword)))
                    {
                        element.ReplaceNodes("");
                    }

                    foreach (var element in elements.Where(element => element.Name.LocalName == LtiDefaults.RechtstextPdf))
                    {
                        // Only the length of the PDF data is kept. For example, 80000 base64
                        // characters become a short text that contains 80000.
                        if (!string.IsNullOrEmpty(element.Value))
                            element.Value = "" + element.Value.Length + "";
                    }

                    foreach (var element in elements.Where(element => element.Name.LocalName == LtiDefaults.RechtstextText || element.Name.LocalName == LtiDefaults.RechtstextHtml))
                    {
                        var value = element.Value ?? string.Empty;
                        // Example: with maxTextLength 1000, a 5000-character text keeps its first
                        // 1000 characters followed by the original length, 5000.
                        if (value.Length > maxTextLength)
                            element.Value = value.Substring(0, maxTextLength) + "" + value.Length + "";
                    }

                    // Credentials sent as attributes on any element are overwritten as well.
                    foreach (var attribute in elements.SelectMany(element => element.Attributes()).Where(attribute => attribute.Name.LocalName == LtiDefaults.UserAuthToken || attribute.Name.LocalName == LtiDefaults.UserPassword))
                    {
                        attribute.Value = "";
                    }
                }

                // XDocument.ToString leaves out the declaration, so it is prepended on its own
                // line.
                var result = (document.Declaration != null ? document.Declaration?.ToString() + Environment.NewLine : string.Empty) + document.ToString(SaveOptions.None);
                // A result longer than maxLength is cut to maxLength characters and a suffix is
                // appended.
                return result.Length > maxLength ? result.Substring(0, maxLength) + "" : result;
            }
            catch
            {
                try
                {
                    // Fallback for input that does not parse. Only the first 4000 characters pass
                    // through both regexes, and the output is capped at 500 characters.
                    var text = xml.Length > 4000 ? xml.Substring(0, 4000) : xml;
                    text = ElementRedactionRegex.Replace(text, match => "" + match.Groups[1].Value + "" + match.Groups[1].Value + "");
                    text = ValueRedactionRegex.Replace(text, match => match.Groups[1].Value + "");
                    return text.Length > 500 ? text.Substring(0, 500) + "" : text;
                }
                catch
                {
                    // Reached only when the regex fallback itself throws, for example on a match
                    // timeout.
                    return "";
                }
            }
        }
    }
}
