/*
 * Records the one attachment download per store and language, with its source hash and merge flag.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;

public class LegalTextEmailAttachment : BaseEntity
{
    public int StoreId { get; set; }

    public int LanguageId { get; set; }

    public int DownloadId { get; set; }

    public string SourceHash { get; set; }

    public bool IsMerged { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
