/*
 * Maps each of the four plugin entity types to a table named after its own class. No column is
 * renamed. Both properties build a new dictionary on every read.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Data;

public class BaseNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(LegalText), nameof(LegalText) },
        { typeof(LegalTextHistory), nameof(LegalTextHistory) },
        { typeof(LegalTextLog), nameof(LegalTextLog) },
        { typeof(LegalTextEmailAttachment), nameof(LegalTextEmailAttachment) }
    };

    public Dictionary<(Type, string), string> ColumnName => new();
}
