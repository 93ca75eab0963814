/*
 * Limits the old title stored in a history row to a nullable 400-character string.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Data.Mapping.Builders;

public class LegalTextHistoryBuilder : NopEntityBuilder<LegalTextHistory>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(LegalTextHistory.OldTitle)).AsString(400).Nullable();
    }
}
