/*
 * Search filter for the documents grid, adding only the HasTexts flag.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

public record LegalTextDocumentSearchModel : BaseSearchModel
{
    public bool HasTexts { get; set; }
}
