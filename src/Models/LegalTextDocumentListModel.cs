/*
 * Paged grid result holding LegalTextDocumentModel rows, adding nothing to BasePagedListModel.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

public record LegalTextDocumentListModel : BasePagedListModel<LegalTextDocumentModel>
{
}
