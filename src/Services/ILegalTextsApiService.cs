/*
 * Declares the endpoint contract: a raw XML request or a coded rejection is turned into a response
 * string, and a license check is also offered.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;

public interface ILegalTextsApiService
{
    Task<string> ProcessAsync(string xml, string ipAddress, bool isHttps, int requestBytes);
    Task<string> RejectAsync(LtiErrorCode errorCode, string message, string ipAddress, int requestBytes, bool writeLog);
    Task<string> CheckLicenseAsync();
}
