/*
 * Filter for the history grid, limited to one topic and language, with their names kept for
 * display.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

public record LegalTextHistorySearchModel : BaseSearchModel
{
    public int TopicId { get; set; }

    public int LanguageId { get; set; }

    public string TopicName { get; set; }

    public string LanguageName { get; set; }
}
