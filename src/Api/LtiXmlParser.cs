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
        private static readonly Regex ElementRedactionRegex = new Regex("", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline, TimeSpan.FromSeconds(2));

        private static readonly Regex ValueRedactionRegex = new Regex("", RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(2));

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
            if (string.IsNullOrWhiteSpace(xml))
                throw new LtiException(LtiErrorCode.ParsingError, "", null);

            XDocument document;
            try
            {
                document = LoadDocument(xml);
            }
            catch (Exception ex)
            {
                throw new LtiException(LtiErrorCode.ParsingError, "", ex);
            }

            var root = document.Root;
            if (root == null || !string.Equals(root.Name.LocalName, "", StringComparison.Ordinal))
                throw new LtiException(LtiErrorCode.ParsingError, "", null);

            var userName = GetTrimmedValue(root, "");
            var password = GetValue(root, "");

            var request = new LtiRequest
            {
                ApiVersion = GetTrimmedValue(root, ""),
                Token = GetTrimmedValue(root, "")
            };
            request.HasUserPass = !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
            request.Action = GetTrimmedValue(root, "")?.ToLowerInvariant();
            request.AccountId = GetTrimmedValue(root, "");

            var mode = GetTrimmedValue(root, "")?.ToLowerInvariant();
            if (mode == "")
                request.TestMode = "";
            else if (string.IsNullOrEmpty(mode))
                request.TestMode = null;
            else
                request.TestMode = "";

            request.Push = new LtiPushData
            {
                Type = GetTrimmedValue(root, ""),
                TypeUcase = GetTrimmedValue(root, ""),
                Title = GetTrimmedValue(root, ""),
                Country = GetTrimmedValue(root, ""),
                Language = GetTrimmedValue(root, ""),
                LanguageIso6392b = GetTrimmedValue(root, ""),
                PdfFilenameBaseSuggestion = GetTrimmedValue(root, ""),
                PdfFilenameSuggestion = GetTrimmedValue(root, ""),
                PdfLocalizedFilenameBaseSuggestion = GetTrimmedValue(root, ""),
                PdfUrl = GetTrimmedValue(root, ""),
                Pdf = GetValue(root, ""),
                PdfMd5Hash = GetTrimmedValue(root, ""),
                Text = GetValue(root, ""),
                Html = GetValue(root, "")
            };
            return request;
        }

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
                    var elements = root.DescendantsAndSelf().ToList();

                    foreach (var element in elements.Where(element => !element.HasElements && (element.Name.LocalName == "" || element.Name.LocalName == "")))
                    {
                        if (!string.IsNullOrEmpty(element.Value))
                            element.Value = "";
                    }

                    foreach (var element in elements.Where(element => element.HasElements && (element.Name.LocalName == "" || element.Name.LocalName == "")))
                    {
                        element.ReplaceNodes("");
                    }

                    foreach (var element in elements.Where(element => element.Name.LocalName == ""))
                    {
                        if (!string.IsNullOrEmpty(element.Value))
                            element.Value = "" + element.Value.Length + "";
                    }

                    foreach (var element in elements.Where(element => element.Name.LocalName == "" || element.Name.LocalName == ""))
                    {
                        var value = element.Value ?? string.Empty;
                        if (value.Length > maxTextLength)
                            element.Value = value.Substring(0, maxTextLength) + "" + value.Length + "";
                    }

                    foreach (var attribute in elements.SelectMany(element => element.Attributes()).Where(attribute => attribute.Name.LocalName == "" || attribute.Name.LocalName == ""))
                    {
                        attribute.Value = "";
                    }
                }

                var result = (document.Declaration != null ? document.Declaration?.ToString() + Environment.NewLine : string.Empty) + document.ToString(SaveOptions.None);
                return result.Length > maxLength ? result.Substring(0, maxLength) + "" : result;
            }
            catch
            {
                try
                {
                    var text = xml.Length > 4000 ? xml.Substring(0, 4000) : xml;
                    text = ElementRedactionRegex.Replace(text, match => "" + match.Groups[1].Value + "" + match.Groups[1].Value + "");
                    text = ValueRedactionRegex.Replace(text, match => match.Groups[1].Value + "");
                    return text.Length > 500 ? text.Substring(0, 500) + "" : text;
                }
                catch
                {
                    return "";
                }
            }
        }
    }
}
