/*
 * Builds the XML request bodies for the legal-text API. CreateAuthenticationDoc makes the base
 * document: API version, token, account id, action and an optional test-mode element. BuildPush
 * then adds the legal-text elements: type, title, country, language codes, plain text, HTML and,
 * when supplied, a PDF with its MD5 hash. Language codes are turned into three-letter codes by
 * GetIso6392b.
 */
using System.Security.Cryptography;
using System.Xml.Linq;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;

public static class LtiSampleXml
{
    /// <summary>
    /// Keys are matched case-insensitively, so "DE" or "de-ch" also hit, and region-tagged entries
    /// map to the same code as their base language.
    /// </summary>
    private static readonly Dictionary<string, string> Iso6391To6392b = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cs"] = "cze",
        ["cy"] = "wel",
        ["de"] = "ger",
        ["de-CH"] = "ger",
        ["el"] = "gre",
        ["eu"] = "baq",
        ["fr"] = "fre",
        ["hy"] = "arm",
        ["is"] = "ice",
        ["mk"] = "mac",
        ["my"] = "bur",
        ["nl"] = "dut",
        ["nl-BE"] = "dut",
        ["ro"] = "rum",
        ["sk"] = "slo",
        ["sq"] = "alb",
        ["zh"] = "chi",
        ["zh-CN"] = "chi"
    };

    public static string GetIso6392b(string languageCode)
    {
        // Null or blank input gives an empty string, so BuildPush writes an empty element instead
        // of failing.
        if (string.IsNullOrWhiteSpace(languageCode))
            return string.Empty;

        // The table is checked first, so its entries win over the culture lookup below.
        if (Iso6391To6392b.TryGetValue(languageCode.Trim(), out var mapped))
            return mapped;

        try
        {
            // Names the culture lookup rejects throw, and the catch returns the trimmed,
            // lowercased input, e.g. "XX" becomes "xx".
            return System.Globalization.CultureInfo.GetCultureInfo(languageCode.Trim()).ThreeLetterISOLanguageName;
        }
        catch
        {
            return languageCode.Trim().ToLowerInvariant();
        }
    }

    public static string BuildSimple(string token, string action, string accountId)
        => ToString(CreateAuthenticationDoc(token, action, accountId, null));

    public static string BuildPush(string token, string accountId, string ltiType, string languageCode, string countryCode, byte[] pdf, bool write)
    {
        // Push always passes a mode, so its document always carries the test-mode element.
        var doc = CreateAuthenticationDoc(token, LtiDefaults.ActionPush, accountId, write ? LtiDefaults.TestModeWrite : LtiDefaults.TestModeDryRun);
        var root = doc.Root!;
        // The invariant culture keeps the timestamp format the same on any server locale.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        var title = $"{ltiType} (IT-Recht Kanzlei Test {now} UTC)";

        root.Add(new XElement(LtiDefaults.RechtstextType, ltiType.ToLowerInvariant()));
        root.Add(new XElement(LtiDefaults.RechtstextTypeUcase, ltiType.ToUpperInvariant()));
        root.Add(new XElement(LtiDefaults.RechtstextTitle, title));
        root.Add(new XElement(LtiDefaults.RechtstextCountry, (countryCode ?? string.Empty).ToUpperInvariant()));
        root.Add(new XElement(LtiDefaults.RechtstextLanguage, (languageCode ?? string.Empty).ToLowerInvariant()));
        root.Add(new XElement(LtiDefaults.RechtstextLanguageIso6392b, GetIso6392b(languageCode)));
        root.Add(new XElement(LtiDefaults.RechtstextText, title));
        // The title is HTML-encoded inside the markup, and XElement then escapes the whole markup
        // again as XML text.
        root.Add(new XElement(LtiDefaults.RechtstextHtml, $"<h1>{System.Net.WebUtility.HtmlEncode(title)}</h1>"));

        // PDF elements appear only for a non-null, non-empty array. The hash is lowercase hex of
        // MD5 over the raw bytes, not over the Base64 text.
        if (pdf is { Length: > 0 })
        {
            root.Add(new XElement(LtiDefaults.RechtstextPdfFilenamebaseSuggestion, ltiType));
            root.Add(new XElement(LtiDefaults.RechtstextPdfLocalizedFilenamebaseSuggestion, ltiType));
            root.Add(new XElement(LtiDefaults.RechtstextPdf, Convert.ToBase64String(pdf)));
            root.Add(new XElement(LtiDefaults.RechtstextPdfMd5Hash, Convert.ToHexString(MD5.HashData(pdf)).ToLowerInvariant()));
        }

        return ToString(doc);
    }

    private static XDocument CreateAuthenticationDoc(string token, string action, string accountId, string mode)
    {
        var root = new XElement(LtiDefaults.RootElement,
            new XElement(LtiDefaults.ApiVersion, LtiDefaults.SampleApiVersion),
            new XElement(LtiDefaults.UserAuthToken, token ?? string.Empty),
            new XElement(LtiDefaults.UserAccountId, accountId ?? string.Empty),
            new XElement(LtiDefaults.Action, action));
        // A null or empty mode leaves the element out, which is how BuildSimple's documents carry
        // no test mode.
        if (!string.IsNullOrEmpty(mode))
            root.Add(new XElement(LtiDefaults.MelveVoTestMode, mode));

        return new XDocument(new XDeclaration("1.0", "UTF-8", null), root);
    }

    /// <summary>
    /// XDocument.ToString leaves out the declaration, so it is put in front by hand.
    /// </summary>
    private static string ToString(XDocument document)
        => document.Declaration + Environment.NewLine + document.Root;
}
