/*
 * Carries one logged exchange of legal texts to the admin views, with one property for each shown
 * field and a caption for each labelled property taken from a localized resource key through
 * NopResourceDisplayName. The entity id comes from BaseNopEntityModel. Text type and result each
 * appear twice, once as a numeric id without a caption and once as a display string with one.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

/// <summary>
/// Represents a ITRecht legal text log model
/// </summary>
public record LegalTextLogModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Store")]
    public string StoreName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Action")]
    public string Action { get; set; }

    /// <summary>
    /// Has no resource label, unlike TextType below, which holds the displayable text for the same
    /// type.
    /// </summary>
    public int TextTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.TextType")]
    public string TextType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Language")]
    public string LanguageCode { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Country")]
    public string CountryCode { get; set; }

    /// <summary>
    /// Uses the caption key of the document fields rather than a log key, so changing that resource
    /// changes both screens.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Title")]
    public string Title { get; set; }

    /// <summary>
    /// Numeric form of Result below; it has no caption of its own.
    /// </summary>
    public int ResultId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Result")]
    public string Result { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.ErrorCode")]
    public int ErrorCode { get; set; }

    /// <summary>
    /// Shares the document caption key, as Title does.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Documents.Fields.Topic")]
    public int TopicId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Message")]
    public string Message { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.IpAddress")]
    public string IpAddress { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Duration")]
    public int DurationMs { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.IsTest")]
    public bool IsTest { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Request")]
    public string Request { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Response")]
    public string Response { get; set; }

    /// <summary>
    /// Has no resource label, so it gets no caption from the localized resources.
    /// </summary>
    public int RequestBytes { get; set; }

    #endregion
}
