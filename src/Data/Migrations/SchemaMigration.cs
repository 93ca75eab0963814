/*
 * Creates the four plugin tables and their indexes, and drops the tables again in Down. Up can run
 * more than once: each table and each index is created only when it is absent. Table names come
 * from the name compatibility mapping, so they match the class names.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Data.Migrations;

/// <summary>
/// MigrationProcessType.NoMatter lets this migration run in both the install and the update pass.
/// </summary>
[NopMigration("2026/11/14 16:27:43:5193847", "MelveVo.ITRechtKanzleiLegalTexts base schema", MigrationProcessType.NoMatter)]
public class SchemaMigration : FluentMigrator.Migration
{
    /// <summary>
    /// Index names are fixed strings, so the existence checks in Up find an index from an earlier
    /// run.
    /// </summary>
    private const string LegalTextIndex = "IX_ZENDATRA_ITRK_LegalText_Store_Type_Language";
    private const string HistoryIndex = "IX_ZENDATRA_ITRK_History_Topic_Language";
    private const string LogIndex = "IX_ZENDATRA_ITRK_Log_CreatedOnUtc";
    private const string EmailAttachmentIndex = "IX_ZENDATRA_ITRK_EmailAttachment_Store_Language";

    /// <summary>
    /// Each name is looked up on every access rather than cached.
    /// </summary>
    private static string LegalTextTable => NameCompatibilityManager.GetTableName(typeof(LegalText));
    private static string HistoryTable => NameCompatibilityManager.GetTableName(typeof(LegalTextHistory));
    private static string LogTable => NameCompatibilityManager.GetTableName(typeof(LegalTextLog));
    private static string EmailAttachmentTable => NameCompatibilityManager.GetTableName(typeof(LegalTextEmailAttachment));

    public override void Up()
    {
        // Tables must exist before their indexes, so these calls come first.
        this.CreateTableIfNotExists<LegalText>();
        this.CreateTableIfNotExists<LegalTextHistory>();
        this.CreateTableIfNotExists<LegalTextLog>();
        this.CreateTableIfNotExists<LegalTextEmailAttachment>();

        // The unique key allows at most one legal text per store, text type and language. A second
        // push for the same combination must update that row, not insert a new one.
        if (!Schema.Table(LegalTextTable).Index(LegalTextIndex).Exists())
        {
            Create.Index(LegalTextIndex)
                .OnTable(LegalTextTable)
                .OnColumn(nameof(LegalText.StoreId)).Ascending()
                .OnColumn(nameof(LegalText.TextTypeId)).Ascending()
                .OnColumn(nameof(LegalText.LanguageId)).Ascending()
                .WithOptions().Unique()
                .WithOptions().NonClustered();
        }

        // Id descending puts the newest history entries first within a topic and language.
        if (!Schema.Table(HistoryTable).Index(HistoryIndex).Exists())
        {
            Create.Index(HistoryIndex)
                .OnTable(HistoryTable)
                .OnColumn(nameof(LegalTextHistory.TopicId)).Ascending()
                .OnColumn(nameof(LegalTextHistory.LanguageId)).Ascending()
                .OnColumn(nameof(LegalTextHistory.Id)).Descending()
                .WithOptions().NonClustered();
        }

        if (!Schema.Table(LogTable).Index(LogIndex).Exists())
        {
            // The log index sorts by Id descending only.
            Create.Index(LogIndex)
                .OnTable(LogTable)
                .OnColumn(nameof(LegalTextLog.Id)).Descending()
                .WithOptions().NonClustered();
        }

        if (!Schema.Table(EmailAttachmentTable).Index(EmailAttachmentIndex).Exists())
        {
            // The unique key allows at most one attachment row per store and language.
            Create.Index(EmailAttachmentIndex)
                .OnTable(EmailAttachmentTable)
                .OnColumn(nameof(LegalTextEmailAttachment.StoreId)).Ascending()
                .OnColumn(nameof(LegalTextEmailAttachment.LanguageId)).Ascending()
                .WithOptions().Unique()
                .WithOptions().NonClustered();
        }
    }

    /// <summary>
    /// Tables are dropped in the reverse of their creation order. Each drop is skipped when the
    /// table is already gone, and dropping a table also removes its indexes.
    /// </summary>
    public override void Down()
    {
        if (Schema.Table(EmailAttachmentTable).Exists())
            Delete.Table(EmailAttachmentTable);

        if (Schema.Table(LogTable).Exists())
            Delete.Table(LogTable);

        if (Schema.Table(HistoryTable).Exists())
            Delete.Table(HistoryTable);

        if (Schema.Table(LegalTextTable).Exists())
            Delete.Table(LegalTextTable);
    }
}
