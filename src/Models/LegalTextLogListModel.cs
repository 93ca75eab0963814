using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

/// <summary>
/// Represents a ITRecht legal text log list model
/// </summary>
public record LegalTextLogListModel : BasePagedListModel<LegalTextLogModel>
{
}
