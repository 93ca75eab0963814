using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

/// <summary>
/// Represents a ITRecht legal text history list model
/// </summary>
public record LegalTextHistoryListModel : BasePagedListModel<LegalTextHistoryModel>
{
}
