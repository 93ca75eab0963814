/*
 * Maps the plugin's two public endpoints. The PDF route carries the text type and language code as
 * route values to the public controller's Pdf action. The API route goes to the API controller's
 * Index action. Both route names and paths come from ITRechtKanzleiLegalTextsDefaults.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Infrastructure;

public class RouteProvider : BaseRouteProvider, IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        // A request to PdfPath followed by "/a/b" binds type "a" and languageCode "b" for the Pdf
        // action.
        endpointRouteBuilder.MapControllerRoute(ITRechtKanzleiLegalTextsDefaults.PdfRouteName,
            ITRechtKanzleiLegalTextsDefaults.PdfPath + "/{type}/{languageCode}",
            new { controller = "ITRechtKanzleiLegalTextsPublic", action = nameof(ITRechtKanzleiLegalTextsPublicController.Pdf) });
        endpointRouteBuilder.MapControllerRoute(ITRechtKanzleiLegalTextsDefaults.ApiRouteName,
            ITRechtKanzleiLegalTextsDefaults.ApiPath,
            new { controller = "ApiITRechtKanzleiLegalTexts", action = nameof(ApiITRechtKanzleiLegalTextsController.Index) });
    }

    public int Priority => 0;
}
