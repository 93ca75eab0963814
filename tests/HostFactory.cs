/*
 * Runs the shop in-process through WebApplicationFactory and gives the tests their shared helpers:
 * HTTP clients for either scheme, scoped service access, settings, log and store access, builders
 * for API XML and push data, and a direct route into the import service. InScope creates a service
 * scope around each action and disposes it afterwards. Anything read from scoped services must
 * therefore be materialized, for example with ToList, before the action returns.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

/// <summary>The host in-process, with the plugin installed on start</summary>
public class HostFactory : WebApplicationFactory<Program>
{
    public const string ApiPath = "/" + ITRechtKanzleiLegalTextsDefaults.ApiPath;

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");

    /// <summary>
    /// The scheme chosen here is what the API's HTTPS check sees; redirects are not followed, so
    /// tests can assert on 302 answers.
    /// </summary>
    public HttpClient Client(bool https = true) =>
        CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri(https ? "https://localhost" : "http://localhost"), AllowAutoRedirect = false });

    public async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// Uses the root provider; store id 0 loads the settings shared by all stores.
    /// </summary>
    public Task<ITRechtKanzleiLegalTextsSettings> SettingsAsync(int storeId = 0) =>
        Services.GetRequiredService<ISettingService>().LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(storeId);

    /// <summary>
    /// Ordered by Id, so the last element is the newest row.
    /// </summary>
    public Task<List<LegalTextLog>> LogAsync() => InScope(sp => Task.FromResult(sp.GetRequiredService<IRepository<LegalTextLog>>().Table.OrderBy(l => l.Id).ToList()));

    /// <summary>
    /// InsertAsync assigns the store's Id, which callers then use as the account id and the
    /// settings scope.
    /// </summary>
    public Task<Store> AddStoreAsync() => InScope(async sp =>
    {
        var store = new Store { Name = "Second store", Url = "http://second.example/", DefaultLanguageId = 1 };
        await sp.GetRequiredService<IRepository<Store>>().InsertAsync(store);
        return store;
    });

    /// <summary>Posts XML to the API route and parses the answer</summary>
    public async Task<XElement> PostAsync(string xml, bool https = true)
    {
        var response = await Client(https).PostAsync(ApiPath, new StringContent(xml, Encoding.UTF8, "application/xml"));
        // Every answer, errors included, must be served as application/xml; a body that is not XML
        // makes Parse throw.
        Assert.Equal("application/xml", response.Content.Headers.ContentType?.MediaType);
        return XElement.Parse(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// A null token leaves the auth token element out, because XElement ignores null content; the
    /// version text 1.0 is what a test replaces to make an unsupported version.
    /// </summary>
    public static string Xml(string token, string action, params (string Name, string Value)[] elements) =>
        new XElement(LtiDefaults.RootElement,
            new XElement(LtiDefaults.ApiVersion, "1.0"),
            token == null ? null : new XElement(LtiDefaults.UserAuthToken, token),
            new XElement(LtiDefaults.Action, action),
            elements.Select(e => new XElement(e.Name, e.Value))).ToString();

    /// <summary>A push of a legal text, with a PDF unless null</summary>
    public static LtiPushData Push(string type = "agb", string title = "AGB", string html = "<p>AGB</p>", string language = "en", byte[] pdf = null) => new()
    {
        Type = type,
        Title = title,
        Html = html,
        Text = title,
        Language = language,
        LanguageIso6392b = language == "de" ? "ger" : "eng",
        Country = "DE",
        PdfLocalizedFilenameBaseSuggestion = pdf == null ? null : title,
        Pdf = pdf == null ? null : Convert.ToBase64String(pdf),
        PdfMd5Hash = pdf == null ? null : Convert.ToHexString(MD5.HashData(pdf))
    };

    /// <summary>
    /// Builds the service outside the container with null dependencies, only to make a sample PDF.
    /// </summary>
    public byte[] SamplePdf(string title) => new LegalTextsPdfService(null, null, null).CreateSamplePdf(title);

    /// <summary>Imports a push as the API would after its checks, behind the licence check</summary>
    public Task<LegalTextImportResult> ImportAsync(LtiPushData push, int languageId = 1, Action<ITRechtKanzleiLegalTextsSettings> configure = null, bool dryRun = false) =>
        InScope(async sp =>
        {
            // Imports into the first store with that store's settings. configure changes only the
            // loaded object for this call, and the import service is called directly, so the API's
            // request, account and licence checks are skipped.
            var store = (await sp.GetRequiredService<Nop.Services.Stores.IStoreService>().GetAllStoresAsync())[0];
            var settings = await SettingsAsync(store.Id);
            configure?.Invoke(settings);
            var language = await sp.GetRequiredService<Nop.Services.Localization.ILanguageService>().GetLanguageByIdAsync(languageId);
            return await sp.GetRequiredService<ILegalTextImportService>().ImportAsync(push, store, language, settings, dryRun);
        });

    /// <summary>Posts a form to an admin action and parses its JSON answer</summary>
    public async Task<JsonElement> JsonAsync(string url, params (string, string)[] form)
    {
        var response = await Client().PostAsync(url, Form(form));
        // A non-success status throws here, before any JSON is parsed.
        response.EnsureSuccessStatusCode();
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    public static FormUrlEncodedContent Form(params (string Key, string Value)[] values) =>
        new(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value)));
}
