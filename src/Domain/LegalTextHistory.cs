/*
 * Holds a snapshot of a topic's earlier title and body, tied by LogId to the log entry of the push
 * that replaced it.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

public class LegalTextHistory : BaseEntity
{
    public int StoreId { get; set; }

    public int TextTypeId { get; set; }

    public int TopicId { get; set; }

    public int LanguageId { get; set; }

    public int LogId { get; set; }

    public string OldTitle { get; set; }

    public string OldBody { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Casts TextTypeId in both directions without checking the value.
    /// </summary>
    public LegalTextType TextType
    {
        get => (LegalTextType)TextTypeId;
        set => TextTypeId = (int)value;
    }
}
