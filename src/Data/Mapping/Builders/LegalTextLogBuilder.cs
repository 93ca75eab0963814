/*
 * Sets lengths for the string columns of the log table. Each column is nullable, so a log row can
 * be written without knowing the action, locale, title or client address.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Data.Mapping.Builders;

public class LegalTextLogBuilder : NopEntityBuilder<LegalTextLog>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(LegalTextLog.Action)).AsString(20).Nullable()
            .WithColumn(nameof(LegalTextLog.LanguageCode)).AsString(10).Nullable()
            .WithColumn(nameof(LegalTextLog.CountryCode)).AsString(10).Nullable()
            .WithColumn(nameof(LegalTextLog.Title)).AsString(400).Nullable()
            .WithColumn(nameof(LegalTextLog.IpAddress)).AsString(100).Nullable();
    }
}
