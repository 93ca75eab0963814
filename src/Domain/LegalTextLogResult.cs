/*
 * Result codes spaced ten apart; Info is zero, the default value.
 */
namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain
{
    /// <summary>
    /// Transfer-Protokoll Ergebniscodes.
    /// </summary>
    public enum LegalTextLogResult
    {
        Info = 0,

        Updated = 10,

        Unchanged = 20,

        DryRun = 30,

        Error = 40
    }
}
