/*
 * Sets explicit column lengths and nullability for the text fields of the legal text table.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Data.Mapping.Builders;

public class LegalTextBuilder : NopEntityBuilder<LegalText>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Only the string columns listed here get lengths. Html and PlainText are not listed. The
        // hash columns are sized to hex digests: 64 characters for SHA-256 and 32 for MD5.
        table
            .WithColumn(nameof(LegalText.LanguageCode)).AsString(10).Nullable()
            .WithColumn(nameof(LegalText.CountryCode)).AsString(10).Nullable()
            .WithColumn(nameof(LegalText.Title)).AsString(400).Nullable()
            .WithColumn(nameof(LegalText.PdfFileName)).AsString(400).Nullable()
            .WithColumn(nameof(LegalText.HtmlHash)).AsString(64).Nullable()
            .WithColumn(nameof(LegalText.PdfMd5)).AsString(32).Nullable()
            .WithColumn(nameof(LegalText.PdfSourceUrl)).AsString(2000).Nullable();
    }
}
