/*
 * One row of the admin legal-text documents grid, with store, text type, language, topic and PDF
 * state already turned into display strings. Properties marked with NopResourceDisplayName take
 * their localized labels from those resource keys. The numeric ids TextTypeId, LanguageId and
 * TopicId have no label and sit next to their readable forms.
 */
using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

public record LegalTextDocumentModel : BaseNopEntityModel
{
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Store")]
    public string StoreName { get; set; }

    public int TextTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.TextType")]
    public string TextType { get; set; }

    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Language")]
    public string LanguageName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Country")]
    public string CountryCode { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Title")]
    public string Title { get; set; }

    public int TopicId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Topic")]
    public string TopicName { get; set; }

    /// <summary>
    /// Kept separate from TopicId, so the grid can tell whether the topic exists without relying on
    /// the id's value.
    /// </summary>
    public bool TopicExists { get; set; }

    public string PageUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Pdf")]
    public bool HasPdf { get; set; }

    public string PdfInfo { get; set; }

    /// <summary>
    /// UpdatedOn and LastPushOn are non-nullable, so an unset value is DateTime.MinValue rather
    /// than null.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.UpdatedOn")]
    public DateTime UpdatedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.LastPushOn")]
    public DateTime LastPushOn { get; set; }
}
