namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain
{
    /// <summary>
    /// The four supported legal text types.
    /// </summary>
    public enum LegalTextType
    {
        Imprint = 10,

        Terms = 20,

        Privacy = 30,

        Withdrawal = 40
    }
}
