// Stand-in for the nopCommerce host: loads the plugin, registers the stand-in services, seeds one store,
// two languages and the shop topics, installs the plugin and offers the shop pages around it.
using System.Net;
using FluentMigrator.Runner;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Models.Topics;

// Builds a small web host that finds the plugin's startups, event consumers, schedule task, route
// providers and FluentMigrator migrations by scanning its assembly. It seeds a shop with one
// store, two languages and two topics, runs the migrations into a SQLite file and installs the
// plugin. It then serves pages that raise the topic, admin-menu, system-warning and message-token
// events the plugin handles. During install, EngineContext.Current.ServiceProvider points at the
// seeding scope, so anything resolved through it gets that scope's services; afterwards it points
// back at the root provider.
var root = AppContext.BaseDirectory;
var pluginAssembly = typeof(ITRechtKanzleiLegalTextsPlugin).Assembly;
var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

services.AddHttpContextAccessor();
services.AddControllersWithViews().AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null).AddApplicationPart(pluginAssembly)
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(root)));

services.AddSingleton<INopFileProvider>(new NopFileProvider(root));
services.AddSingleton<IPluginService>(new PluginService(Path.Combine(root, "Plugins")));
services.AddSingleton<ISettingService, SettingService>();
services.AddSingleton<IStaticCacheManager, StaticCacheManager>();
services.AddSingleton<IPermissionService, PermissionService>();
services.AddSingleton<IDateTimeHelper, DateTimeHelper>();
services.AddSingleton(typeof(MemoryTable<>));
services.AddScoped(typeof(IRepository<>), typeof(MemoryRepository<>));
services.AddScoped<IEventPublisher, EventPublisher>();
services.AddScoped<ILocalizationService, LocalizationService>();
services.AddScoped<ILanguageService, LanguageService>();
services.AddScoped<ILocalizedEntityService, LocalizedEntityService>();
services.AddScoped<Nop.Services.Logging.ILogger, Logger>();
services.AddScoped<IDownloadService, DownloadService>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<IQueuedEmailService, QueuedEmailService>();
services.AddScoped<IStoreService, StoreService>();
services.AddScoped<IStoreMappingService, StoreMappingService>();
services.AddScoped<ITopicService, TopicService>();
services.AddScoped<ITopicTemplateService, TopicTemplateService>();
services.AddScoped<IUrlRecordService, UrlRecordService>();
services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
services.AddScoped<HostContext>();
services.AddScoped<IWebHelper>(sp => sp.GetRequiredService<HostContext>());
services.AddScoped<IStoreContext>(sp => sp.GetRequiredService<HostContext>());
services.AddScoped<IWorkContext>(sp => sp.GetRequiredService<HostContext>());
services.AddScoped(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>().Result);

//the plugin: its class, its startup, its consumers and its schedule task
services.AddScoped(sp =>
{
    var plugin = ActivatorUtilities.CreateInstance<ITRechtKanzleiLegalTextsPlugin>(sp);
    plugin.PluginDescriptor = ((PluginService)sp.GetRequiredService<IPluginService>()).Descriptors.First(d => d.SystemName == PluginLog.SystemName);
    return plugin;
});
foreach (var startup in pluginAssembly.GetTypes().Where(t => typeof(INopStartup).IsAssignableFrom(t) && !t.IsAbstract))
    ((INopStartup)Activator.CreateInstance(startup)).ConfigureServices(services, builder.Configuration);
foreach (var type in pluginAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
{
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);
    if (typeof(IScheduleTask).IsAssignableFrom(type))
        services.AddScoped(type);
}

//the plugin's schema in a SQLite file
Directory.CreateDirectory(Path.Combine(root, "App_Data"));
services.AddFluentMigratorCore()
    .ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString($"Data Source={Path.Combine(root, "App_Data", "nop.db")}")
        .ScanIn(pluginAssembly).For.Migrations());

var app = builder.Build();
EngineContext.Current.ServiceProvider = app.Services;
app.UseRouting();
app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action}/{id?}");
foreach (var provider in pluginAssembly.GetTypes().Where(t => typeof(IRouteProvider).IsAssignableFrom(t) && !t.IsAbstract))
    ((IRouteProvider)Activator.CreateInstance(provider)).RegisterRoutes(app);
app.MapControllerRoute("Admin", "Admin/{action=Index}/{id?}", new { controller = "Host" });
app.MapControllerRoute("Topic", "{seName}", new { controller = "Host", action = "Topic" });
app.MapControllerRoute("Home", "", new { controller = "Host", action = "Home" });

//seed the shop and install the plugin
using (var scope = app.Services.CreateScope())
{
    var sp = scope.ServiceProvider;
    var url = (app.Configuration["urls"] ?? "http://localhost").Split(';')[0].TrimEnd('/') + "/";
    await sp.GetRequiredService<IRepository<Language>>().InsertAsync(new Language { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en", Published = true, DisplayOrder = 1 });
    await sp.GetRequiredService<IRepository<Language>>().InsertAsync(new Language { Name = "Deutsch", LanguageCulture = "de-DE", UniqueSeoCode = "de", Published = true, DisplayOrder = 2 });
    await sp.GetRequiredService<IRepository<Store>>().InsertAsync(new Store { Name = "Your store name", Url = url, DefaultLanguageId = 1 });
    await sp.GetRequiredService<IRepository<TopicTemplate>>().InsertAsync(new TopicTemplate { Name = "Default template", ViewPath = "TopicDetails" });
    foreach (var (systemName, title) in new[] { ("ConditionsOfUse", "Conditions of use"), ("PrivacyInfo", "Privacy notice") })
    {
        var topic = new Topic { SystemName = systemName, Title = title, Body = $"<p>{title} of the shop.</p>", Published = true, TopicTemplateId = 1 };
        await sp.GetRequiredService<ITopicService>().InsertTopicAsync(topic);
        await sp.GetRequiredService<IUrlRecordService>().SaveSlugAsync(topic, await sp.GetRequiredService<IUrlRecordService>().ValidateSeNameAsync(topic, null, title, true), 0);
    }

    EngineContext.Current.ServiceProvider = sp;
    sp.GetRequiredService<IMigrationRunner>().MigrateUp();
    await HostController.InstallAsync(sp);
    EngineContext.Current.ServiceProvider = app.Services;
}

app.Run();

/// <summary>Store, language and store scope of the current request</summary>
public class HostContext : IWebHelper, IStoreContext, IWorkContext
{
    private readonly IHttpContextAccessor _accessor;
    private readonly IStoreService _storeService;
    private readonly ILanguageService _languageService;

    public HostContext(IHttpContextAccessor accessor, IStoreService storeService, ILanguageService languageService)
    {
        _accessor = accessor;
        _storeService = storeService;
        _languageService = languageService;
    }

    private string Read(string name) => _accessor.HttpContext?.Request.Query[name].FirstOrDefault() ?? _accessor.HttpContext?.Request.Cookies[name];

    public string GetStoreLocation() => GetCurrentStoreAsync().Result.Url;

    /// <summary>
    /// This always returns the first store, whatever the request host. nopCommerce instead picks
    /// the store whose hosts match the request and falls back to the first store only when none
    /// does.
    /// </summary>
    public async Task<Store> GetCurrentStoreAsync() => (await _storeService.GetAllStoresAsync()).First();

    /// <summary>
    /// The scope is read from the storeScope query value or cookie on any request, and is 0 when
    /// that is missing or not a number. nopCommerce reads it from the current customer's saved
    /// admin setting and gives 0 whenever there is only one store.
    /// </summary>
    public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(int.TryParse(Read("storeScope"), out var id) ? id : 0);

    /// <summary>
    /// The language is chosen by the lang query value or cookie matched against UniqueSeoCode, then
    /// the store's default, then the first language. The customer's saved language, which
    /// nopCommerce consults, is never read here.
    /// </summary>
    public async Task<Language> GetWorkingLanguageAsync()
    {
        var languages = await _languageService.GetAllLanguagesAsync();
        var store = await GetCurrentStoreAsync();
        return languages.FirstOrDefault(l => l.UniqueSeoCode == Read("lang"))
            ?? languages.FirstOrDefault(l => l.Id == store.DefaultLanguageId) ?? languages.First();
    }
}

/// <summary>The shop pages around the plugin: topic page, admin menu and warnings, order email, task, uninstall</summary>
public class HostController : Controller
{
    private static string Encode(string text) => WebUtility.HtmlEncode(text ?? string.Empty);

    private ContentResult Page(string title, string body) =>
        Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(title)}</title></head><body><h1>{Encode(title)}</h1>{body}</body></html>", "text/html");

    /// <summary>
    /// This calls the plugin's InstallAsync directly and only flags the descriptor in memory.
    /// nopCommerce's plugin service records the pending install and applies it on restart.
    /// </summary>
    public static async Task InstallAsync(IServiceProvider sp)
    {
        var plugin = sp.GetRequiredService<ITRechtKanzleiLegalTextsPlugin>();
        await plugin.InstallAsync();
        plugin.PluginDescriptor.Installed = true;
    }

    public IActionResult Home() => Page("Your store name", "<ul><li><a href=\"/Admin\">Administration</a></li><li><a href=\"/conditions-of-use\">Conditions of use</a></li><li><a href=\"/privacy-notice\">Privacy notice</a></li></ul>");

    /// <summary>Topic page that renders the plugin's widget zone</summary>
    public async Task<IActionResult> Topic(string seName, [FromServices] IUrlRecordService urlRecordService, [FromServices] ITopicService topicService,
        [FromServices] ILocalizedEntityService localizedEntityService, [FromServices] IWorkContext workContext)
    {
        var record = await urlRecordService.GetBySlugAsync(seName);
        var topic = record?.EntityName == nameof(Nop.Core.Domain.Topics.Topic) ? await topicService.GetTopicByIdAsync(record.EntityId) : null;
        // Only the Published flag is checked. The ACL and store-mapping checks that nopCommerce's
        // topic page makes are not done here.
        if (topic == null || !topic.Published)
            return NotFound();

        var language = await workContext.GetWorkingLanguageAsync();
        string Localized(string key, string value) => localizedEntityService.GetLocalizedValueAsync(language.Id, topic.Id, nameof(Nop.Core.Domain.Topics.Topic), key).Result is { Length: > 0 } text ? text : value;
        var model = new TopicModel { Id = topic.Id, SystemName = topic.SystemName, Title = Localized("Title", topic.Title), Body = Localized("Body", topic.Body), SeName = seName };
        var plugin = HttpContext.RequestServices.GetRequiredService<ITRechtKanzleiLegalTextsPlugin>();
        var zone = Nop.Web.Framework.Infrastructure.PublicWidgetZones.CustomerTopicDetailsBottom;
        ViewBag.Widget = plugin.PluginDescriptor.Installed && HttpContext.RequestServices.GetRequiredService<WidgetSettings>().ActiveWidgetSystemNames.Contains(PluginLog.SystemName)
            && (await plugin.GetWidgetZonesAsync()).Contains(zone) ? plugin.GetWidgetViewComponent(zone) : null;
        ViewBag.Zone = zone;
        return View("~/Views/Host/Topic.cshtml", model);
    }

    /// <summary>Admin start page: menu, system warnings and the message tokens</summary>
    public async Task<IActionResult> Index([FromServices] IEventPublisher eventPublisher, [FromServices] ITRechtKanzleiLegalTextsPlugin plugin)
    {
        var menu = new AdminMenuItem { SystemName = "Home", Title = "Home" };
        await eventPublisher.PublishAsync(new AdminMenuCreatedEvent(menu));
        var warnings = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warnings);
        var tokens = new AdditionalTokensAddedEvent();
        await eventPublisher.PublishAsync(tokens);

        string Menu(AdminMenuItem item) => $"<li>{(item.Url == null ? Encode(item.Title) : $"<a href=\"{Encode(item.Url)}\">{Encode(item.Title)}</a>")}" +
            (item.ChildNodes.Any() ? $"<ul>{string.Concat(item.ChildNodes.Select(Menu))}</ul>" : string.Empty) + "</li>";
        return Page("Administration",
            $"<h2>Menu</h2><ul id=\"menu\">{string.Concat(menu.ChildNodes.Select(Menu))}</ul>" +
            $"<p><a href=\"{Encode(plugin.GetConfigurationPageUrl())}\">Configure the plugin</a></p>" +
            $"<h2>System warnings</h2><ul id=\"warnings\">{string.Concat(warnings.SystemWarnings.Select(w => $"<li>{w.Level}: {(w.DontEncode ? w.Text : Encode(w.Text))}</li>"))}</ul>" +
            $"<h2>Message tokens</h2><p id=\"tokens\">{Encode(string.Join(", ", tokens.AdditionalTokens.Select(t => $"%{t}%")))}</p>" +
            "<form method=\"post\" action=\"/Admin/CompleteOrder\"><button>Complete an order</button></form>" +
            "<form method=\"post\" action=\"/Admin/RunTask\"><button>Run the maintenance task</button></form>" +
            "<form method=\"post\" action=\"/Admin/Uninstall\"><button>Uninstall the plugin</button></form>");
    }

    /// <summary>Completes an order: raises the message events of the order-completed customer email and queues it</summary>
    [HttpPost]
    public async Task<IActionResult> CompleteOrder([FromServices] IEventPublisher eventPublisher, [FromServices] IQueuedEmailService queuedEmailService,
        [FromServices] IStoreContext storeContext, [FromServices] IWorkContext workContext)
    {
        var order = new Order { Id = Random.Shared.Next(1000, 9999), StoreId = (await storeContext.GetCurrentStoreAsync()).Id, CustomerLanguageId = (await workContext.GetWorkingLanguageAsync()).Id };
        order.CustomOrderNumber = order.Id.ToString();
        var template = new MessageTemplate
        {
            Name = MessageTemplateSystemNames.OrderCompletedCustomerNotification,
            Subject = "Your order %Order.OrderNumber% is completed",
            Body = "<p>Your order %Order.OrderNumber% is completed.</p>%LegalTexts.TermsHtml%<p><a href=\"%LegalTexts.TermsPdfUrl%\">Terms (PDF)</a> <a href=\"%LegalTexts.WithdrawalPdfUrl%\">Withdrawal (PDF)</a></p>%LegalTexts.WithdrawalHtml%"
        };
        var tokens = new List<Token> { new("Order.OrderNumber", order.CustomOrderNumber) };
        await eventPublisher.PublishAsync(new EntityTokensAddedEvent<Order>(order));
        await eventPublisher.PublishAsync(new MessageTokensAddedEvent(template, tokens));

        string Replace(string text) => tokens.Aggregate(text, (current, token) =>
            current.Replace($"%{token.Key}%", token.NeverHtmlEncoded ? token.Value?.ToString() : Encode(token.Value?.ToString())));
        var email = new QueuedEmail { To = "customer@example.com", Subject = Replace(template.Subject), Body = Replace(template.Body), CreatedOnUtc = DateTime.UtcNow };
        await queuedEmailService.InsertQueuedEmailAsync(email);
        return RedirectToAction(nameof(QueuedEmail), new { id = email.Id });
    }

    /// <summary>Shows a queued email with its attachments</summary>
    public async Task<IActionResult> QueuedEmail(int id, [FromServices] IQueuedEmailService queuedEmailService, [FromServices] IDownloadService downloadService)
    {
        var email = await queuedEmailService.GetQueuedEmailByIdAsync(id);
        if (email == null)
            return NotFound();
        var download = await downloadService.GetDownloadByIdAsync(email.AttachedDownloadId);
        return Page($"Queued email {email.Id}: {email.Subject}",
            $"<div id=\"body\">{email.Body}</div><h2>Attachments</h2><ul id=\"attachments\">" +
            (download == null ? string.Empty : $"<li>download {download.Id}: {Encode(download.Filename + download.Extension)} ({download.DownloadBinary?.Length} bytes)</li>") +
            (string.IsNullOrEmpty(email.AttachmentFilePath) ? string.Empty : $"<li>file: {Encode(email.AttachmentFileName)} ({new FileInfo(email.AttachmentFilePath).Length} bytes)</li>") + "</ul>");
    }

    /// <summary>Runs the plugin's schedule task now</summary>
    [HttpPost]
    public async Task<IActionResult> RunTask([FromServices] IScheduleTaskService scheduleTaskService)
    {
        var task = await scheduleTaskService.GetTaskByTypeAsync(ITRechtKanzleiLegalTextsDefaults.TaskType);
        if (task == null)
            return Page("Schedule task", "<p>The task is not installed.</p>");
        await ((IScheduleTask)HttpContext.RequestServices.GetRequiredService(typeof(ITRechtKanzleiLegalTextsPlugin).Assembly.GetType(task.Type, true))).ExecuteAsync();
        return Page("Schedule task", $"<p>{Encode(task.Name)} has run.</p>");
    }

    /// <summary>Uninstalls the plugin and drops its schema</summary>
    [HttpPost]
    public async Task<IActionResult> Uninstall([FromServices] IMigrationRunner migrationRunner)
    {
        var plugin = HttpContext.RequestServices.GetRequiredService<ITRechtKanzleiLegalTextsPlugin>();
        if (!plugin.PluginDescriptor.Installed)
            return Page("Uninstall", "<p>The plugin is not installed.</p>");
        // The plugin uninstalls at once and its descriptor is only unflagged in memory, unlike
        // nopCommerce, which marks the uninstall as pending until restart.
        await plugin.UninstallAsync();
        migrationRunner.MigrateDown(0);
        plugin.PluginDescriptor.Installed = false;
        return Page("Uninstall", "<p>The plugin has been uninstalled.</p>");
    }
}

public partial class Program
{
}
