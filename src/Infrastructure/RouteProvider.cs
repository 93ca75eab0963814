using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Infrastructure;

public class RouteProvider : BaseRouteProvider, IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        endpointRouteBuilder.MapControllerRoute(Constants.Routes.PdfDownloadRouteName,
            "LegalTexts/Pdf/{filename}",
            new { controller = Constants.Controllers.PublicController, action = nameof(PublicITRechtKanzleiLegalTextsController.Download) });
        endpointRouteBuilder.MapControllerRoute(Constants.Routes.Api,
            "LegalTexts/Api",
            new { controller = Constants.Controllers.ApiController, action = nameof(ApiITRechtKanzleiLegalTextsController.Index) });
    }

    public int Priority => 0;
}
