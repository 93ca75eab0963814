using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

/// <summary>Admin configuration model bound to the settings page.</summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>The id of the configuration's active store scope.</summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    /// <summary>Use the legal text service API.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>Indicates whether the Enabled flag is overridden per store in override mode.</summary>
    public bool Enabled_OverrideForStore { get; set; }

    /// <summary>Base URL of the legal text service API.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.EndpointUrl")]
    public string EndpointUrl { get; set; }

    /// <summary>API token for the legal text service.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.ApiToken")]
    public string ApiToken { get; set; }

    /// <summary>Requires HTTPS for EndpointUrl.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.RequireHttps")]
    public bool RequireHttps { get; set; }

    /// <summary>Indicates whether multiple stores exist, enabling the per-store override checkboxes.</summary>
    public bool IsMultiStore { get; set; }

    /// <summary>Account id of the legal text service; shown for diagnostics.</summary>
    public int AccountId { get; set; }

    /// <summary>Topic mapped to the terms text.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.TermsTopicId")]
    public int TermsTopicId { get; set; }

    /// <summary>Indicates whether the terms topic is overridden per store in override mode.</summary>
    public bool TermsTopicId_OverrideForStore { get; set; }

    /// <summary>True when the saved terms topic no longer exists.</summary>
    public bool TermsTopicMissing { get; set; }

    /// <summary>Topic mapped to the privacy text.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.PrivacyTopicId")]
    public int PrivacyTopicId { get; set; }

    /// <summary>Indicates whether the privacy topic is overridden per store in override mode.</summary>
    public bool PrivacyTopicId_OverrideForStore { get; set; }

    /// <summary>True when the saved privacy topic no longer exists.</summary>
    public bool PrivacyTopicMissing { get; set; }

    /// <summary>Topic mapped to the withdrawal text.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.WithdrawalTopicId")]
    public int WithdrawalTopicId { get; set; }

    /// <summary>Indicates whether the withdrawal topic is overridden per store in override mode.</summary>
    public bool WithdrawalTopicId_OverrideForStore { get; set; }

    /// <summary>True when the saved withdrawal topic no longer exists.</summary>
    public bool WithdrawalTopicMissing { get; set; }

    /// <summary>Topic mapped to the imprint text.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.ImprintTopicId")]
    public int ImprintTopicId { get; set; }

    /// <summary>Indicates whether the imprint topic is overridden per store in override mode.</summary>
    public bool ImprintTopicId_OverrideForStore { get; set; }

    /// <summary>True when the saved imprint topic no longer exists.</summary>
    public bool ImprintTopicMissing { get; set; }

    /// <summary>Available topics for the per-store topic mapping dropdowns.</summary>
    public IList<SelectListItem> AvailableTopics { get; set; }

    /// <summary>Updates imported topic titles when texts change.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.UpdateTopicTitle")]
    public bool UpdateTopicTitle { get; set; }

    /// <summary>Indicates whether the title flag is overridden per store in override mode.</summary>
    public bool UpdateTopicTitle_OverrideForStore { get; set; }

    /// <summary>Whether imported topics are published in the storefront.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.PublishTopic")]
    public bool PublishTopic { get; set; }

    /// <summary>Indicates whether the publish flag is overridden per store in override mode.</summary>
    public bool PublishTopic_OverrideForStore { get; set; }

    /// <summary>Countries for which the legal texts apply.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.AllowedCountries")]
    public string AllowedCountries { get; set; }

    /// <summary>Indicates whether the country list is overridden per store in override mode.</summary>
    public bool AllowedCountries_OverrideForStore { get; set; }

    /// <summary>Shows the PDF link in storefront legal pages.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.ShowPdfLink")]
    public bool ShowPdfLink { get; set; }

    /// <summary>Indicates whether the PDF link flag is overridden per store in override mode.</summary>
    public bool ShowPdfLink_OverrideForStore { get; set; }

    /// <summary>Attaches the legal text PDF to customer order placement emails.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.AttachPdfToOrderEmail")]
    public bool AttachPdfToOrderEmail { get; set; }

    /// <summary>Indicates whether the email attachment flag is overridden per store in override mode.</summary>
    public bool AttachPdfToOrderEmail_OverrideForStore { get; set; }

    /// <summary>Trusted PDF hosts.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.AllowedPdfHosts")]
    public string AllowedPdfHosts { get; set; }

    /// <summary>API action used by the connection test.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Test.Action")]
    public string TestAction { get; set; }

    /// <summary>Existing API actions for the test dropdown.</summary>
    public IList<SelectListItem> AvailableTestActions { get; set; }

    /// <summary>Selected legal text type for test requests.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Test.Type")]
    public int TestTypeId { get; set; }

    /// <summary>Available API test types.</summary>
    public IList<SelectListItem> AvailableTestTypes { get; set; }

    /// <summary>Selected language for test requests.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Test.Language")]
    public int TestLanguageId { get; set; }

    /// <summary>Available languages for test requests.</summary>
    public IList<SelectListItem> AvailableTestLanguages { get; set; }

    /// <summary>Allows write requests in the connection test.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Test.Write")]
    public bool TestWrite { get; set; }

    /// <summary>Inactive previous versions to keep.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.HistoryVersionsToKeep")]
    public int HistoryVersionsToKeep { get; set; }

    /// <summary>Days to keep synchronisation logs.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.LogRetentionDays")]
    public int LogRetentionDays { get; set; }

    /// <summary>Search model for the log list.</summary>
    public LegalTextLogSearchModel LogSearchModel { get; set; }

    /// <summary>Shows debug information for administrator troubleshooting.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    /// <summary>The storefront URL used for licensing.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.StoreUrl")]
    public string StoreUrl { get; set; }

    /// <summary>The license serial number.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Fields.SerialNumber")]
    public string SerialNumber { get; set; }

    /// <summary>Persisted license status shown on the settings page.</summary>
    public LicenseStatus LicenseStatus { get; set; }

    /// <summary>End of the trial period, if any.</summary>
    public string TrialPeriodEnd { get; set; }

    /// <summary>Default constructor required for model binding and initialization of list properties.</summary>
    public ConfigurationModel()
    {
        // The lists start empty so views and the controller can add to or enumerate them without
        // null checks. A form post sends back only the selected values, never the option lists, so
        // after binding these lists are empty and must be refilled before the view is shown again.
        // One topic list feeds all four mapping dropdowns (terms, privacy, withdrawal, imprint),
        // and each selected value binds to its own TopicId property.
        this.AvailableTopics = new List<SelectListItem>();
        // The selected test action binds to the TestAction string, so option values here have to
        // match the action names the connection test expects.
        this.AvailableTestActions = new List<SelectListItem>();
        // The selected option binds to the int TestTypeId, so each option value must be a number.
        // A non-numeric value would fail int binding and leave the property at its default of
        // zero.
        this.AvailableTestTypes = new List<SelectListItem>();
        // The selected option binds to the int TestLanguageId, with the same numeric-value rule as
        // the test types above.
        this.AvailableTestLanguages = new List<SelectListItem>();
        // The nested log search model is created here so the settings view can render the log list
        // without a null check. Because it is a fresh instance, it holds only its own defaults
        // until the controller fills it.
        this.LogSearchModel = new LegalTextLogSearchModel();
    }
}
