/*
 * Wraps an injected HttpClient for two calls: a size-capped GET download and an XML POST, each
 * bounded by its own per-call timeout. Neither method throws on HTTP or transport failures. Each
 * returns a tuple whose Error is null on success and holds a short message otherwise, with
 * StatusCode 0 when no response was obtained. A 3xx response reaching these methods is reported
 * through RedirectUrl rather than treated as content.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

public class LegalTextsHttpClient
{
    private readonly HttpClient _httpClient;

    public LegalTextsHttpClient(HttpClient httpClient)
    {
        // The client timeout is infinite, so only each call's CancellationTokenSource decides how
        // long a request may run.
        httpClient.Timeout = Timeout.InfiniteTimeSpan;
        httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(
            "nopCommerce-ITRechtKanzlei/" + ITRechtKanzleiLegalTextsDefaults.ModuleVersion);
        _httpClient = httpClient;
    }

    public virtual async Task<(byte[] Content, int StatusCode, string RedirectUrl, string Error)> DownloadAsync(
        string url, int maxBytes, int timeoutSeconds)
    {
        // The timer covers the whole call, including reading the body, not just waiting for
        // headers.
        using var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // ResponseHeadersRead returns once headers arrive, so the size checks below run before
            // the body is buffered.
            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellation.Token);
            var statusCode = (int)response.StatusCode;

            if (statusCode is >= 300 and < 400)
            {
                var location = response.Headers.Location;
                // A relative Location is resolved against the request url, e.g. "b" against a
                // request path "/x/a" gives "/x/b".
                var redirectUrl = location is null
                    ? null
                    : location.IsAbsoluteUri ? location.ToString() : new Uri(new Uri(url), location).ToString();

                return (null, statusCode, redirectUrl, $"HTTP {statusCode}");
            }

            if (!response.IsSuccessStatusCode)
                return (null, statusCode, null, $"HTTP {statusCode} {response.ReasonPhrase}");

            var declaredLength = response.Content.Headers.ContentLength;
            // A missing Content-Length makes this comparison false, so bodies of unknown length
            // fall through to the streamed check.
            if (declaredLength > maxBytes)
                return (null, statusCode, null, "content_too_large");

            await using var stream = await response.Content.ReadAsStreamAsync(cancellation.Token);
            using var buffer = new System.IO.MemoryStream();
            var chunk = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(chunk, cancellation.Token)) > 0)
            {
                // The check runs before writing, so the buffer never exceeds maxBytes. A body of
                // exactly maxBytes is accepted.
                if (buffer.Length + read > maxBytes)
                    return (null, statusCode, null, "content_too_large");

                buffer.Write(chunk, 0, read);
            }

            return (buffer.ToArray(), statusCode, null, null);
        }
        catch (OperationCanceledException)
        {
            // This catch must stay ahead of the general one, so that a timeout gets its own
            // message instead of the exception text.
            return (null, 0, null, $"request_timeout_{timeoutSeconds}s");
        }
        catch (Exception exception)
        {
            // The inner message is preferred because wrapper exceptions often carry a less
            // specific outer message.
            return (null, 0, null, exception.InnerException?.Message ?? exception.Message);
        }
    }

    public virtual async Task<(int StatusCode, string Body, string RedirectUrl, string Error)> PostXmlAsync(
        string url, string xml, int timeoutSeconds)
    {
        using var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(xml, System.Text.Encoding.UTF8, "application/xml")
            };

            // The whole body is buffered with no size limit, unlike DownloadAsync.
            using var response = await _httpClient.SendAsync(request, cancellation.Token);
            var body = await response.Content.ReadAsStringAsync(cancellation.Token);
            var statusCode = (int)response.StatusCode;

            // Location is returned as given, not resolved. Non-success statuses still return a
            // null Error, so callers must check StatusCode.
            string redirect = statusCode is >= 300 and < 400 ? response.Headers.Location?.ToString() : null;
            return (statusCode, body, redirect, null);
        }
        catch (OperationCanceledException)
        {
            return (0, null, null, $"request_timeout_{timeoutSeconds}s");
        }
        catch (Exception exception)
        {
            return (0, null, null, exception.InnerException?.Message ?? exception.Message);
        }
    }
}
