/*
 * Gives the email attachment table its one explicitly sized column: a nullable source hash of up
 * to 100 characters.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Data.Mapping.Builders;

public class LegalTextEmailAttachmentBuilder : NopEntityBuilder<LegalTextEmailAttachment>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(LegalTextEmailAttachment.SourceHash)).AsString(100).Nullable();
    }
}
