/*
 * Provides the single POST endpoint for the XML requests of the legal-texts service, and it always
 * answers with XML, including errors. It asks the per-IP rate limiter first, then reads the XML
 * from a form field or the raw body. It then measures the XML's UTF-8 size and passes it to the
 * API service for processing, or to RejectAsync when the limiter or the size check refuses it.
 */
using System.Text;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Mvc;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;

/// <summary>
/// Receives the XML requests of the IT-Recht Kanzlei service
/// </summary>
public partial class ApiITRechtKanzleiLegalTextsController : Controller
{
    #region Fields

    private readonly ILegalTextsApiService _apiService;
    private readonly LegalTextsRateLimiter _rateLimiter;

    #endregion

    #region Ctor

    public ApiITRechtKanzleiLegalTextsController(ILegalTextsApiService apiService,
        LegalTextsRateLimiter rateLimiter)
    {
        _apiService = apiService;
        _rateLimiter = rateLimiter;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Takes the XML as the raw request body or as the form field "xml" and answers with the response XML
    /// </summary>
    [HttpPost]
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(ITRechtKanzleiLegalTextsDefaults.MaxRequestBytes + 1048576)]
    [RequestFormLimits(ValueLengthLimit = ITRechtKanzleiLegalTextsDefaults.MaxRequestBytes + 1048576)]
    public virtual async Task<IActionResult> Index()
    {
        // This is null when the connection has no remote address; the limiter and the log both get
        // the same value.
        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
        string response;

        // A refused caller gets an error response before the body is read, and a log entry with
        // size 0 is written.
        if (!_rateLimiter.Allow(ipAddress))
        {
            response = await _apiService.RejectAsync(LtiErrorCode.RequestNotAllowed, LtiMessages.TooManyRequests, ipAddress, 0, true);
            return Content(response, "application/xml", Encoding.UTF8);
        }

        string xml;
        // A form post carries the XML in the field "xml"; when the field is missing, the result is
        // an empty string.
        if (Request.HasFormContentType)
        {
            var form = await Request.ReadFormAsync();
            xml = form["xml"].ToString();
        }
        else
        {
            using var reader = new StreamReader(Request.Body, Encoding.UTF8);
            xml = await reader.ReadToEndAsync();
        }

        // The attributes above allow 1 MiB beyond MaxRequestBytes, so a body somewhat over the
        // limit still reaches this check and is answered with an XML error. The limit is measured
        // in UTF-8 bytes of the decoded text.
        var requestBytes = Encoding.UTF8.GetByteCount(xml);
        if (requestBytes > ITRechtKanzleiLegalTextsDefaults.MaxRequestBytes)
            response = await _apiService.RejectAsync(LtiErrorCode.RequestNotAllowed, LtiMessages.RequestTooLarge, ipAddress, requestBytes, true);
        else
            response = await _apiService.ProcessAsync(xml, ipAddress, Request.IsHttps, requestBytes);

        return Content(response, "application/xml", Encoding.UTF8);
    }

    #endregion
}
