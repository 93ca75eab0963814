/*
 * Stores one legal text per store, type and language. It holds the HTML and plain-text body,
 * hashes to detect changes, the linked topic and PDF download ids, and the times of creation,
 * update and last push.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

public class LegalText : BaseEntity
{
    public int StoreId { get; set; }

    public int TextTypeId { get; set; }

    public int LanguageId { get; set; }

    public int TopicId { get; set; }

    public int PdfDownloadId { get; set; }

    public int PdfSize { get; set; }

    public string LanguageCode { get; set; }

    public string CountryCode { get; set; }

    public string Title { get; set; }

    public string PdfFileName { get; set; }

    public string Html { get; set; }

    public string PlainText { get; set; }

    public string HtmlHash { get; set; }

    public string PdfMd5 { get; set; }

    public string PdfSourceUrl { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }

    public DateTime LastPushOnUtc { get; set; }

    /// <summary>
    /// Wraps TextTypeId as an enum. The cast does no checking, so an unknown stored number comes
    /// back as an undefined enum value.
    /// </summary>
    public LegalTextType TextType
    {
        get => (LegalTextType)TextTypeId;
        set => TextTypeId = (int)value;
    }
}
