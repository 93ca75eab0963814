namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

/// <summary>
/// Names of the plugin, as plugin.json and the plugin folder give them
/// </summary>
public static class Constants
{
    /// <summary>System name of the plugin (plugin.json)</summary>
    public const string PluginSystemName = "MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts";

    /// <summary>Support system name of the plugin</summary>
    public const string PluginSupportSystemName = PluginSystemName + ".Support";

    /// <summary>Support-all system name of the plugin</summary>
    public const string PluginSupportAllSystemName = PluginSystemName + ".SupportAll";

    /// <summary>Translator system name of the plugin</summary>
    public const string PluginSupportTranslator = PluginSystemName + ".Translator";

    /// <summary>Folder of the plugin below the shop root</summary>
    public const string PluginFolder = "~/Plugins/" + PluginSystemName + "/";
}

/// <summary>
/// Routes of the plugin's admin pages
/// </summary>
public static class RouteNames
{
    /// <summary>Configuration page</summary>
    public static class Configure
    {
        /// <summary>Path of the configuration page, relative to the store location</summary>
        public const string RoutePattern = "Admin/ITRechtKanzleiLegalTextsSettings/Configure";
    }
}
