/*
 * Adds the plugin's entries to the nopCommerce admin menu each time that menu is built. For users
 * who may manage settings, it finds or creates a top-level "Company" node and attaches a plugin
 * node to it. It then re-sorts the Company children by title and gives the plugin node three
 * children linking to the search, overview and log pages. Titles come from localized resources,
 * and the URLs come from GetRouteUrl, which combines action and controller names.
 */
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Infrastructure;

public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
{
    private readonly ILocalizationService _localizationService;
    private readonly IPermissionService _permissionService;

    public AdminMenuCreatedEventConsumer(ILocalizationService localizationService, IPermissionService permissionService)
    {
        _localizationService = localizationService;
        _permissionService = permissionService;
    }

    /// <summary>
    /// URL of an admin page of the plugin
    /// </summary>
    private string GetRouteUrl(string actionName, string controllerName = "AdminITRechtKanzleiLegalTexts")
    {
        // For example, GetRouteUrl("Search") yields "/Admin/AdminITRechtKanzleiLegalTexts/Search";
        // only the log entry overrides the default controller name.
        return $"/Admin/{controllerName}/{actionName}";
    }

    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        // A null root means there is no menu tree to attach to, so the handler adds nothing.
        if (eventMessage.RootMenuItem is null)
            return;

        // Users without the manage-settings permission get none of these entries, not even a newly
        // created Company node.
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_SETTINGS))
            return;

        const string pluginMenuSystemName = "IT-Recht-Kanzlei-LegalTexts";

        var rootMenuItem = eventMessage.RootMenuItem;
        // Matching on SystemName reuses a Company node already in the tree instead of adding a
        // second one with the same name.
        var companyNode = rootMenuItem.ChildNodes.FirstOrDefault(x => x.SystemName == "Company");
        if (companyNode is null)
        {
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = "Company",
                Title = "Company",
                IconClass =  "fas fa-building-user"
            };
            
            rootMenuItem.ChildNodes.Add(companyNode);
        }
        
        var pluginMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.Title"),
            Visible = true,
            SystemName = pluginMenuSystemName,
            IconClass = "fas fa-database"
        };
        
        companyNode.ChildNodes.Add(pluginMenuItem);

        // Sorting runs after the plugin node is added, so it lands among its siblings by its
        // localized title; the plugin's own children are not sorted and keep the order Search,
        // Overview, Log.
        companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.Search"),
            Url = this.GetRouteUrl(nameof(AdminITRechtKanzleiLegalTextsController.Search)),
            Visible = true,
            SystemName = $"{pluginMenuSystemName}-Search",
            IconClass = "far fa-dot-circle",
        });
        
        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.Overview"),
            Url = this.GetRouteUrl(nameof(AdminITRechtKanzleiLegalTextsController.Index)),
            Visible = true,
            SystemName = $"{pluginMenuSystemName}-Overview",
            IconClass = "far fa-dot-circle",
        });
        
        // The log page is served by a different controller, so its name is passed explicitly
        // instead of using the default.
        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.MelveVo.ITRechtKanzleiLegalTexts.Admin.Menu.Log"),
            Url = this.GetRouteUrl(nameof(ITRechtKanzleiLegalTextsLogController.List), "ITRechtKanzleiLegalTextsLog"),
            Visible = true,
            SystemName = $"{pluginMenuSystemName}-Log",
            IconClass = "far fa-dot-circle",
        });
    }
}
