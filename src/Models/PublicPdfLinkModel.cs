using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

/// <summary>
/// The PDF link shown below a legal text topic
/// </summary>
public record PublicPdfLinkModel : BaseNopModel
{
    public string Url { get; set; }
    public string Title { get; set; }
}
