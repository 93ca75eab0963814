/*
 * Holds every locale resource key of the plugin with its English text and applies these through
 * the localization service. The Resources property builds a new dictionary on each read. Its keys
 * use two prefixes, plus enum keys built from the full type name and member names of LegalTextType
 * and LegalTextLogResult. InstallAsync writes all entries and UnInstallAsync deletes each key.
 * UpdateAsync writes only the missing keys unless a migration forces all of them, so texts changed
 * in the admin keep their value through an ordinary update.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

/// <summary>
/// The English texts of the plugin's locale resources: installed with the plugin, removed on
/// uninstall, completed on update
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// Prefix of the field, test, grid and log resources; a key is the prefix plus the rest, e.g.
    /// Admin + "Fields.Enabled".
    /// </summary>
    private const string Admin = "Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.";
    /// <summary>
    /// Prefix of the menu resources, which sit under a different root than Admin.
    /// </summary>
    private const string Menu = "Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.";

    /// <summary>Resource key and English text of every resource of the plugin</summary>
    public static IDictionary<string, string> Resources => new Dictionary<string, string>
    {
        [Admin + "Fields.Enabled"] = "Enabled",
        [Admin + "Fields.EndpointUrl"] = "API URL",
        [Admin + "Fields.ApiToken"] = "API token",
        [Admin + "Fields.RequireHttps"] = "Require HTTPS",
        [Admin + "Fields.TermsTopicId"] = "Terms and conditions page",
        [Admin + "Fields.PrivacyTopicId"] = "Privacy policy page",
        [Admin + "Fields.WithdrawalTopicId"] = "Right of withdrawal page",
        [Admin + "Fields.ImprintTopicId"] = "Imprint page",
        [Admin + "Fields.UpdateTopicTitle"] = "Update the page title",
        [Admin + "Fields.PublishTopic"] = "Publish the page",
        [Admin + "Fields.AllowedCountries"] = "Accepted countries",
        [Admin + "Fields.ShowPdfLink"] = "Show the PDF link",
        [Admin + "Fields.AttachPdfToOrderEmail"] = "Attach the PDFs to the order email",
        [Admin + "Fields.AllowedPdfHosts"] = "Allowed PDF hosts",
        [Admin + "Fields.HistoryVersionsToKeep"] = "Versions to keep",
        [Admin + "Fields.LogRetentionDays"] = "Days to keep the log",
        [Admin + "Fields.showDebugInfo"] = "Debug mode (plugin log file)",
        [Admin + "Fields.StoreUrl"] = "Store URL",
        [Admin + "Fields.SerialNumber"] = "Serial number",
        [Admin + "Test.Action"] = "Test action",
        [Admin + "Test.Type"] = "Legal text type",
        [Admin + "Test.Language"] = "Language",
        [Admin + "Test.Write"] = "Write",
        [Admin + "Test.Success"] = "The connection test succeeded.",
        [Admin + "Test.Error"] = "The shop answered with error {0}: {1}",
        [Admin + "Test.RequestError"] = "The connection test failed: {0}",
        [Admin + "ConfigurationSaved"] = "The configuration has been saved.",
        [Admin + "TokenGenerated"] = "A new API token has been generated.",
        [Admin + "MissingToken"] = "Generate an API token first.",
        [Admin + "ResourcesDefaultsRestored"] = "The default texts have been restored.",
        [Admin + "LicenseChanged"] = "The licence has been changed.",
        [Admin + "Configure.TopicMissing"] = "missing",
        [Admin + "Configure.SelectAllTopics"] = "Create a new page",
        [Admin + "Configure.NoTopicSelected"] = "Do not import",
        [Admin + "Configure.AvailableTestAction"] = "Check credentials (getversion)",
        [Admin + "Configure.AvailableTestAction.WriteChecklistItem"] = "Account list (getaccountlist)",
        [Admin + "Configure.AvailableTestAction.Push"] = "Send a sample text (push)",
        [Admin + "Document.LanguageStandard"] = "Standard",
        [Admin + "Documents.Fields.Store"] = "Store",
        [Admin + "Documents.Fields.TextType"] = "Type",
        [Admin + "Documents.Fields.Language"] = "Language",
        [Admin + "Documents.Fields.Country"] = "Country",
        [Admin + "Documents.Fields.Title"] = "Title",
        [Admin + "Documents.Fields.Topic"] = "Page",
        [Admin + "Documents.Fields.Pdf"] = "PDF",
        [Admin + "Documents.Fields.UpdatedOn"] = "Updated on",
        [Admin + "Documents.Fields.LastPushOn"] = "Last transfer on",
        [Admin + "History.LanguageStandard"] = "Standard",
        [Admin + "History.NoTranslation"] = "(no translation)",
        [Admin + "History.Fields.Language"] = "Language",
        [Admin + "History.Fields.OldTitle"] = "Title",
        [Admin + "History.Fields.OldBody"] = "Text",
        [Admin + "History.Fields.CreatedOn"] = "Saved on",
        [Admin + "Log.All"] = "All",
        [Admin + "Log.Fields.CreatedOn"] = "Date",
        [Admin + "Log.Fields.Store"] = "Store",
        [Admin + "Log.Fields.Action"] = "Action",
        [Admin + "Log.Fields.TextType"] = "Type",
        [Admin + "Log.Fields.Language"] = "Language",
        [Admin + "Log.Fields.Country"] = "Country",
        [Admin + "Log.Fields.Result"] = "Result",
        [Admin + "Log.Fields.ErrorCode"] = "Code",
        [Admin + "Log.Fields.Message"] = "Message",
        [Admin + "Log.Fields.IpAddress"] = "IP address",
        [Admin + "Log.Fields.Duration"] = "Duration (ms)",
        [Admin + "Log.Fields.IsTest"] = "Test",
        [Admin + "Log.Fields.Request"] = "Request",
        [Admin + "Log.Fields.Response"] = "Response",
        [Admin + "Log.Search.CreatedFrom"] = "From",
        [Admin + "Log.Search.CreatedTo"] = "To",
        [Admin + "Log.Search.Result"] = "Result",
        [Admin + "Log.Search.TextType"] = "Type",
        [Menu + "Title"] = "IT-Recht Kanzlei Legal Texts",
        [Menu + "Search"] = "History",
        [Menu + "Overview"] = "Imported texts",
        [Menu + "Log"] = "Transfer log",
        [$"Enums.{typeof(LegalTextType).FullName}.{LegalTextType.Imprint}"] = "Imprint",
        [$"Enums.{typeof(LegalTextType).FullName}.{LegalTextType.Terms}"] = "Terms and conditions",
        [$"Enums.{typeof(LegalTextType).FullName}.{LegalTextType.Privacy}"] = "Privacy policy",
        [$"Enums.{typeof(LegalTextType).FullName}.{LegalTextType.Withdrawal}"] = "Right of withdrawal",
        [$"Enums.{typeof(LegalTextLogResult).FullName}.{LegalTextLogResult.Info}"] = "Info",
        [$"Enums.{typeof(LegalTextLogResult).FullName}.{LegalTextLogResult.Updated}"] = "Updated",
        [$"Enums.{typeof(LegalTextLogResult).FullName}.{LegalTextLogResult.Unchanged}"] = "Unchanged",
        [$"Enums.{typeof(LegalTextLogResult).FullName}.{LegalTextLogResult.DryRun}"] = "Dry run",
        [$"Enums.{typeof(LegalTextLogResult).FullName}.{LegalTextLogResult.Error}"] = "Error"
    };

    /// <summary>Installs (or restores) the English text of every resource</summary>
    public static async Task InstallAsync()
    {
        // The localization service is resolved from the engine because this class is static and
        // gets nothing injected. All entries go to it in one call, and existing values are
        // overwritten.
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
    }

    /// <summary>Removes the resources of the plugin</summary>
    public static async Task UnInstallAsync(string systemName)
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // Resources is read once, and its keys are deleted one at a time, so exactly the keys that
        // InstallAsync adds are removed.
        foreach (var key in Resources.Keys)
            await localizationService.DeleteLocaleResourcesAsync(key);
    }

    /// <summary>Adds the missing resources; all of them when a migration is due</summary>
    public static async Task UpdateAsync(bool needsMigration)
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // Collects only the entries to write, so the update call below touches no other resource.
        var resources = new Dictionary<string, string>();
        foreach (var (key, text) in Resources)
        {
            // GetResourceAsync gives back the key itself when it finds no text, which marks a
            // resource as missing. A newly added key is therefore written, while a key that
            // already has a text keeps it, unless needsMigration is set.
            if (needsMigration || await localizationService.GetResourceAsync(key) == key)
                resources[key] = text;
        }

        // The dictionary may be empty when nothing is missing; it is still passed on.
        await localizationService.AddOrUpdateLocaleResourceAsync(resources);
    }
}
