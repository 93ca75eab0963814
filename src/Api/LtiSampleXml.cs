using System.Security.Cryptography;
using System.Xml.Linq;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;

public static class LtiSampleXml
{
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
        if (string.IsNullOrWhiteSpace(languageCode))
            return string.Empty;

        if (Iso6391To6392b.TryGetValue(languageCode.Trim(), out var mapped))
            return mapped;

        try
        {
            return System.Globalization.CultureInfo.GetCultureInfo(languageCode.Trim()).ThreeLetterISOLanguageName;
        }
        catch
        {
            return languageCode.Trim().ToLowerInvariant();
        }
    }

    public static string BuildSimple(string token, string action, string accountId)
        => ToString(CreateAuthenticationDoc(token, action, accountId, "1.3"));

    public static string BuildPush(string token, string accountId, string ltiType, string languageCode, string countryCode, byte[] pdf, bool write)
    {
        var doc = CreateAuthenticationDoc(token, "pushlti", accountId, write ? "write" : "compare");
        var root = doc.Root!;
        var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
        var fileName = $"ltipublik{ltiType}.pdf";
        var fileId = $"file-01-{ltiType}";

        root.Add(new XElement("lti_type", ltiType));
        root.Add(new XElement("lti_type_upper", ltiType.ToUpperInvariant()));
        root.Add(new XElement("lti_control", fileName));
        root.Add(new XElement("country_code", (countryCode ?? string.Empty).ToUpperInvariant()));
        root.Add(new XElement("language_code", (languageCode ?? string.Empty).ToLowerInvariant()));
        root.Add(new XElement("language_code_zip", GetIso6392b(languageCode)));
        root.Add(new XElement("pub_date_long", $"{now}+02:00"));
        root.Add(new XElement("pub_date_short", $"{now}Z"));

        if (pdf is { Length: > 0 })
        {
            root.Add(new XElement("file_id", fileId));
            root.Add(new XElement("file_name", $"{fileId}.pdf"));
            root.Add(new XElement("file_format", fileId));
            root.Add(new XElement("file_data", Convert.ToBase64String(pdf)));
            root.Add(new XElement("file_md5_checksum", Convert.ToHexString(MD5.HashData(pdf)).ToLowerInvariant()));
        }

        return ToString(doc);
    }

    private static XDocument CreateAuthenticationDoc(string token, string action, string accountId, string mode)
    {
        var root = new XElement("request",
            new XElement("interface_version", "1.0"),
            new XElement("token", token ?? string.Empty),
            new XElement("account_id", accountId ?? string.Empty),
            new XElement("action", action));
        if (!string.IsNullOrEmpty(mode))
            root.Add(new XElement("mode", mode));

        return new XDocument(new XDeclaration("1.0", "UTF-8", null), root);
    }

    private static string ToString(XDocument document)
        => document.Declaration + Environment.NewLine + document.Root;
}
