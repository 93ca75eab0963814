/*
 * Collects the outcome of one import: the topic touched, its URL, whether it changed or was
 * created, warnings and the history rows written.
 */
namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

public class LegalTextImportResult
{
    public LegalTextImportResult()
    {
        // The lists are created here and have no setters, so callers add to them and never replace
        // them.
        Warnings = new List<string>();
        HistoryIds = new List<int>();
    }

    public IList<int> HistoryIds { get; }

    public int TopicId { get; set; }

    public string TargetUrl { get; set; }

    public bool Changed { get; set; }

    public bool DryRun { get; set; }

    public bool TopicCreated { get; set; }

    public IList<string> Warnings { get; }

    /// <summary>
    /// DryRun comes first. A dry run that would change the text still reports DryRun, not Updated.
    /// </summary>
    public LegalTextLogResult Result
    {
        get
        {
            if (DryRun)
                return LegalTextLogResult.DryRun;

            return Changed
                ? LegalTextLogResult.Updated
                : LegalTextLogResult.Unchanged;
        }
    }
}
