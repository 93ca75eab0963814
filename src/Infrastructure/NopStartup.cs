/*
 * Registers the plugin's services with the dependency injection container at application startup.
 * A typed HttpClient for LegalTextsHttpClient uses the configured proxy and is set not to follow
 * redirects automatically. Most services are scoped, so each request gets its own instances. The
 * rate limiter and the license server client are singletons shared by all requests. Configure adds
 * no middleware.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Factories;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Logger;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Infrastructure;

public class NopStartup : INopStartup
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        var httpClientBuilder = services.AddHttpClient<LegalTextsHttpClient>();
        httpClientBuilder.WithProxy();
        // Both common primary handler types get automatic redirects turned off; a handler of any
        // other type passes through the switch unchanged.
        httpClientBuilder.ConfigurePrimaryHttpMessageHandler((handler, _) =>
            {
                switch (handler)
                {
                    case System.Net.Http.HttpClientHandler httpClientHandler:
                        httpClientHandler.AllowAutoRedirect = false;
                        break;
                    case System.Net.Http.SocketsHttpHandler socketsHandler:
                        socketsHandler.AllowAutoRedirect = false;
                        break;
                }
            });
        services.AddScoped<ILegalTextService, LegalTextService>();
        services.AddScoped<ILegalTextLogService, LegalTextLogService>();
        services.AddScoped<ILegalTextImportService, LegalTextImportService>();
        services.AddScoped<ILegalTextsApiService, LegalTextsApiService>();
        services.AddScoped<ILegalTextsModelFactory, LegalTextsModelFactory>();
        services.AddScoped<LegalTextsPdfService>();
        services.AddScoped<LegalTextsSelfTestService>();
        services.AddScoped<LegalTextsEmailContext>();
        // As a singleton, the rate limiter holds whatever state it keeps across every request for
        // the application's lifetime.
        services.AddSingleton<LegalTextsRateLimiter>();
        services.AddScoped<TestDataPlugin>();
        services.AddSingleton<LicenseServer.LicenseServerClient>();
        // A factory lambda is needed because the logger takes a constructor argument; each scope
        // builds its own instance.
        services.AddScoped(_ => new ZENDATRALogger(true));
    }

    public void Configure(IApplicationBuilder application)
    {
    }

    public int Order => 3000;
}
