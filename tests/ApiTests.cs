/*
 * Sends requests to the legal-text API through the in-process host and checks each answer's
 * status, numeric error code and message. Each answer is then compared with the newest row of the
 * request log. The push and account handlers sit behind the licence check, which stops the hosted
 * push because the licence has expired, so they are reached by reflection on the resolved API
 * service. AbuseTests has its own fixture instance and covers the wrong-token lockout and the
 * per-minute request limit.
 */
using System.Reflection;
using System.Xml.Linq;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Plugin.Tests;

public class ApiTests : IClassFixture<HostFactory>
{
    private readonly HostFactory _host;

    public ApiTests(HostFactory host) => _host = host;

    /// <summary>
    /// The message is matched as a substring, so callers can pass a fragment; a missing error or
    /// message element fails the test through the null-forgiving dereference.
    /// </summary>
    private static void AssertError(XElement response, LtiErrorCode code, string message)
    {
        Assert.Equal(LtiDefaults.StatusError, response.Element(LtiDefaults.Status)?.Value);
        Assert.Equal((int)code, int.Parse(response.Element(LtiDefaults.Error)!.Value));
        Assert.Contains(message, response.Element(LtiDefaults.ErrorMessage)!.Value);
    }

    [Fact]
    public async Task AnAuthenticatedActionIsStoppedByTheLicenceAndLoggedWithTheTokenRedacted()
    {
        // The real token passes authentication, so the push gets as far as the licence check,
        // which refuses it because the licence has expired.
        var token = (await _host.SettingsAsync()).ApiToken;
        var response = await _host.PostAsync(HostFactory.Xml(token, LtiDefaults.ActionPush));
        AssertError(response, LtiErrorCode.ConfigurationIncomplete, "license has expired");
        Assert.Equal("4.90.0", response.Element(LtiDefaults.MetaShopVersion)?.Value);

        // LogAsync orders by Id, so Last is the row this request wrote; its stored request must
        // keep the auth token element but not the token's value.
        var log = (await _host.LogAsync()).Last();
        Assert.Equal(LtiDefaults.ActionPush, log.Action);
        Assert.Equal(LegalTextLogResult.Error, log.Result);
        Assert.DoesNotContain(token, log.Request);
        Assert.Contains($"<{LtiDefaults.UserAuthToken}", log.Request);
    }

    [Fact]
    public async Task RefusalsInFrontOfTheLicenceCarryTheirCodeAndAreLogged()
    {
        var token = (await _host.SettingsAsync()).ApiToken;
        // Each case is refused before the licence is checked: broken XML, a wrong root, no token,
        // plain HTTP with a valid token, and an unsupported version, made by replacing the 1.0
        // that Xml writes between the version tags with 2.1.
        var cases = new (string Xml, bool Https, LtiErrorCode Code, string Message)[]
        {
            ("<api><action>", true, LtiErrorCode.ParsingError, LtiMessages.ParsingError),
            ("<request/>", true, LtiErrorCode.ParsingError, LtiMessages.InvalidRoot),
            (HostFactory.Xml(null, "getversion"), true, LtiErrorCode.InvalidAuthToken, "token is missing"),
            (HostFactory.Xml(token, "getversion"), false, LtiErrorCode.UnknownError, "HTTPS is required"),
            (HostFactory.Xml(token, "getversion").Replace(">1.0<", ">2.1<"), true, LtiErrorCode.InvalidApiVersion, "not supported")
        };

        // Every refusal must be logged with the same code and message it returned.
        foreach (var (xml, https, code, message) in cases)
        {
            AssertError(await _host.PostAsync(xml, https), code, message);
            var log = (await _host.LogAsync()).Last();
            Assert.Equal((int)code, log.ErrorCode);
            Assert.Contains(message, log.Message);
        }

        //an empty body is refused as no XML
        AssertError(await _host.PostAsync(string.Empty), LtiErrorCode.ParsingError, LtiMessages.NoXml);
        Assert.Equal(LtiMessages.NoXml, (await _host.LogAsync()).Last().Message);
    }

    [Fact]
    public async Task AFormFieldAndARequestOverSixteenMegabytesAreReadAsTheBody()
    {
        // The request XML goes in a form field named xml; the InvalidRoot refusal shows the
        // field's content was parsed as the body.
        var form = await _host.Client().PostAsync(HostFactory.ApiPath, HostFactory.Form(("xml", "<request/>")));
        AssertError(XElement.Parse(await form.Content.ReadAsStringAsync()), LtiErrorCode.ParsingError, LtiMessages.InvalidRoot);

        // A body of MaxRequestBytes + 1 spaces is one byte over the limit; it is refused by size
        // and not as an empty body, so the size check comes first.
        AssertError(await _host.PostAsync(new string(' ', MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.ITRechtKanzleiLegalTextsDefaults.MaxRequestBytes + 1)), LtiErrorCode.RequestNotAllowed, LtiMessages.RequestTooLarge);
    }

    /// <summary>
    /// Resolves the API service in a fresh scope, finds the named non-public instance method on its
    /// concrete type and awaits the Task&lt;T&gt; it returns. An exception thrown synchronously by
    /// the invoked method arrives wrapped in TargetInvocationException and is unwrapped here, so
    /// Assert.ThrowsAsync sees the LtiException itself; one stored in the returned task surfaces
    /// straight from the await.
    /// </summary>
    private Task<T> CallHandlerAsync<T>(string name, params object[] args) => _host.InScope(async sp =>
    {
        var service = sp.GetRequiredService<ILegalTextsApiService>();
        var method = service.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!;
        try
        {
            return await (Task<T>)method.Invoke(service, args)!;
        }
        catch (TargetInvocationException exception)
        {
            throw exception.InnerException!;
        }
    });

    [Fact]
    public async Task TheAccountListGivesEveryEnabledStoreWithItsLanguagesAndCountries()
    {
        // The added store gives the account list a second entry; it is deleted in finally because
        // the fixture's host is shared by the class's other tests.
        var second = await _host.AddStoreAsync();
        try
        {
            var log = new LegalTextLog();
            var response = await CallHandlerAsync<LtiResponse>("GetAccountsAsync", log);
            var xml = XElement.Parse(response.ToXml("4.90.0", "1"));
            var accounts = xml.Elements(LtiDefaults.Account).ToList();
            // Store 1 comes first, then the added store; the first account lists its locales as
            // en, then de.
            Assert.Equal(new[] { "1", second.Id.ToString() }, accounts.Select(a => a.Element(LtiDefaults.AccountId)!.Value));
            Assert.Equal(new[] { "en", "de" }, accounts[0].Descendants(LtiDefaults.Locale).Select(l => l.Value));
            Assert.StartsWith("2 accounts", log.Message);
        }
        finally
        {
            await _host.InScope(async sp => { await sp.GetRequiredService<Nop.Data.IRepository<Nop.Core.Domain.Stores.Store>>().DeleteAsync(second); return 0; });
        }
    }

    [Fact]
    public async Task APushIsRefusedForAnUnknownAccountADisabledStoreACountryOrALanguageTheStoreDoesNotAccept()
    {
        var second = await _host.AddStoreAsync();
        try
        {
            // No store has id 77, so the push fails on the account id; the same request object is
            // then changed and reused for each later case.
            var request = new LtiRequest { Push = HostFactory.Push(), AccountId = "77" };
            var unknown = await Assert.ThrowsAsync<LtiException>(() => CallHandlerAsync<(LtiResponse, LegalTextImportResult)>("PushAsync", request, new LegalTextLog()));
            Assert.Equal(LtiErrorCode.InvalidUserAccountId, unknown.ErrorCode);

            await _host.InScope(async sp =>
            {
                // Saved for the second store only, this allows AT while the push built by Push
                // carries country DE.
                var settings = await _host.SettingsAsync(second.Id);
                settings.AllowedCountries = "AT";
                await sp.GetRequiredService<Nop.Services.Configuration.ISettingService>().SaveSettingAsync(settings, x => x.AllowedCountries, second.Id);
                return 0;
            });
            request.AccountId = second.Id.ToString();
            var country = await Assert.ThrowsAsync<LtiException>(() => CallHandlerAsync<(LtiResponse, LegalTextImportResult)>("PushAsync", request, new LegalTextLog()));
            Assert.Equal(LtiErrorCode.InvalidDocumentCountry, country.ErrorCode);

            await _host.InScope(async sp =>
            {
                var settings = await _host.SettingsAsync(second.Id);
                settings.Enabled = false;
                await sp.GetRequiredService<Nop.Services.Configuration.ISettingService>().SaveSettingAsync(settings, x => x.Enabled, second.Id);
                return 0;
            });
            // AllowedCountries is still AT here, so receiving the not-configured refusal instead
            // of the country refusal shows the enabled check runs before the country check.
            var disabled = await Assert.ThrowsAsync<LtiException>(() => CallHandlerAsync<(LtiResponse, LegalTextImportResult)>("PushAsync", request, new LegalTextLog()));
            Assert.Equal((LtiErrorCode.ConfigurationIncomplete, "Connector is not configured for this account."), (disabled.ErrorCode, disabled.Message));

            // Store 1 accepts en and de, which the refusal message lists; fr is neither.
            request.AccountId = "1";
            request.Push.Language = "fr";
            var language = await Assert.ThrowsAsync<LtiException>(() => CallHandlerAsync<(LtiResponse, LegalTextImportResult)>("PushAsync", request, new LegalTextLog()));
            Assert.Equal(LtiErrorCode.ConfigurationLanguageNotSupported, language.ErrorCode);
            Assert.Contains("en, de", language.Message);
        }
        finally
        {
            await _host.InScope(async sp => { await sp.GetRequiredService<Nop.Data.IRepository<Nop.Core.Domain.Stores.Store>>().DeleteAsync(second); return 0; });
        }
    }

    [Fact]
    public async Task APushBehindTheLicenceImportsIntoTheMappedTopicAndAnswersItsUrl()
    {
        // The handler is called directly, so no licence check runs; the default type agb is
        // imported into topic 1, the terms topic set on install, and the answer carries that
        // topic's URL.
        var request = new LtiRequest { Push = HostFactory.Push(title: "Pushed terms", html: "<p>Pushed terms</p>") };
        var log = new LegalTextLog();
        var (response, result) = await CallHandlerAsync<(LtiResponse, LegalTextImportResult)>("PushAsync", request, log);
        Assert.True(response.IsSuccess);
        Assert.Equal(1, result.TopicId);
        Assert.Equal("http://localhost/conditions-of-use", response.TargetUrl);
        Assert.Contains(response.TargetUrl, XElement.Parse(response.ToXml("4.90.0", "1")).Element(LtiDefaults.TargetUrl)!.Value);
    }
}

public class AbuseTests : IClassFixture<HostFactory>
{
    private readonly HostFactory _host;

    public AbuseTests(HostFactory host) => _host = host;

    [Fact]
    public async Task TenWrongTokensLockTheAddressOutAndTheSixtyFirstRequestOfAMinuteIsRefused()
    {
        var token = (await _host.SettingsAsync()).ApiToken;
        for (var i = 0; i < 10; i++)
            Assert.Equal("Authentication token is invalid.", (await _host.PostAsync(HostFactory.Xml("wrong", "getversion"))).Element(LtiDefaults.ErrorMessage)!.Value);

        // The lockout refuses even the correct token, and that refusal writes no log row, so the
        // count stays the same.
        var logged = (await _host.LogAsync()).Count;
        var locked = await _host.PostAsync(HostFactory.Xml(token, "getversion"));
        Assert.Equal("Too many failed authentication attempts.", locked.Element(LtiDefaults.ErrorMessage)!.Value);
        Assert.Equal(logged, (await _host.LogAsync()).Count);

        // Ten wrong tokens and the locked-out call make eleven requests, and i from 12 to 60 sends
        // requests 12 through 60. The next call is therefore the sixty-first of the minute and
        // hits the rate limit, whose refusal is logged, unlike the lockout.
        for (var i = 12; i <= 60; i++)
            await _host.PostAsync(HostFactory.Xml(token, "getversion"));
        var refused = await _host.PostAsync(HostFactory.Xml(token, "getversion"));
        Assert.Equal(LtiMessages.TooManyRequests, refused.Element(LtiDefaults.ErrorMessage)!.Value);
        Assert.Equal(LtiMessages.TooManyRequests, (await _host.LogAsync()).Last().Message);
    }
}
