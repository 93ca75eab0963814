/*
 * Holds one row per push request. It records timing, size, result, error code, the raw request and
 * response, and the caller's IP address.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

public class LegalTextLog : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }

    public int StoreId { get; set; }

    public int TextTypeId { get; set; }

    public int ResultId { get; set; }

    public int ErrorCode { get; set; }

    public int TopicId { get; set; }

    public int DurationMs { get; set; }

    public int RequestBytes { get; set; }

    public string Action { get; set; }

    public string LanguageCode { get; set; }

    public string CountryCode { get; set; }

    public string Title { get; set; }

    public bool Success { get; set; }

    public bool IsTest { get; set; }

    public string Message { get; set; }

    public string Request { get; set; }

    public string Response { get; set; }

    public string IpAddress { get; set; }

    /// <summary>
    /// Stores the enum as its integer in ResultId. Reading an unknown number returns an undefined
    /// enum value and does not throw.
    /// </summary>
    public LegalTextLogResult Result
    {
        get => (LegalTextLogResult)ResultId;
        set => ResultId = (int)value;
    }
}
