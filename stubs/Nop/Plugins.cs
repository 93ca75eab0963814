// Stand-in for nopCommerce (Nop.Services.Plugins, Nop.Services.Cms): plugin descriptors read from plugin.json.
using System.Text.Json;

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public interface IMiscPlugin : IPlugin
    {
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    /// <summary>Descriptor of a plugin, from its plugin.json</summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public bool Installed { get; set; }
    }

    public enum LoadPluginsMode
    {
        InstalledOnly
    }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    }

    /// <summary>Reads every Plugins/*/plugin.json below the content root</summary>
    public class PluginService : IPluginService
    {
        public PluginService(string pluginsPath)
        {
            Descriptors = Directory.Exists(pluginsPath)
                ? Directory.GetFiles(pluginsPath, "plugin.json", SearchOption.AllDirectories)
                    .Select(file => JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file))).ToList()
                : new List<PluginDescriptor>();
        }

        public IList<PluginDescriptor> Descriptors { get; }

        /// <summary>
        /// The TPlugin type is ignored, and Installed comes straight from plugin.json, whereas
        /// nopCommerce also matches the plugin type and takes the installed state from its own list
        /// of installed plugins.
        /// </summary>
        public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin =>
            Task.FromResult(Descriptors.FirstOrDefault(d => d.SystemName == systemName && d.Installed));
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
        bool HideInWidgetList { get; }
    }
}
