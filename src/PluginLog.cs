using System;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

public static class PluginLog
{
    /// <summary>
    /// Gets the release version of the plugin
    /// </summary>
    public const int ReleaseVersion = 100;

    /// <summary>
    /// Gets the system name of the plugin
    /// </summary>
    public static string SystemName => Constants.PluginSystemName;

    /// <summary>
    /// Gets the support system name of the plugin
    /// </summary>
    public static string SupportSystemName => Constants.PluginSupportSystemName;

    /// <summary>
    /// Gets the support-all system name of the plugin
    /// </summary>
    public static string SupportAllSystemName => Constants.PluginSupportAllSystemName;

    /// <summary>
    /// Gets the translator system name of the plugin
    /// </summary>
    public static string TranslatorSystemName => Constants.PluginSupportTranslator;

    public static string Folder => Constants.PluginFolder;

    /// <summary>
    /// Gets the release date of the plugin for its nopCommerce version
    /// </summary>
    public static DateTime NopCommerceReleaseDate => new DateTime(year: 2026, month: 10, day: 27);
}
