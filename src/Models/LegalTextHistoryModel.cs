/*
 * One earlier version of a topic's legal text, with the previous title and body, the store,
 * language, text type and creation time. The ids TopicId, LanguageId, LogId and ReturnLanguageId
 * have no display label and go with the row but are not labelled fields.
 */
using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

public record LegalTextHistoryModel : BaseNopEntityModel
{
    public int TopicId { get; set; }

    /// <summary>
    /// Uses the Documents resource key, so this label matches the Topic column in the documents
    /// grid; TextType and StoreName reuse keys the same way.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Topic")]
    public string TopicName { get; set; }

    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.History.Fields.Language")]
    public string LanguageName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.TextType")]
    public string TextType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Store")]
    public string StoreName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.History.Fields.OldTitle")]
    public string OldTitle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.History.Fields.OldBody")]
    public string OldBody { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.History.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    public int LogId { get; set; }

    public int ReturnLanguageId { get; set; }
}
