// Stand-in for nopCommerce (Nop.Data): in-memory repositories and the FluentMigrator glue of the plugin's schema.
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;
using Nop.Core.Events;
using Nop.Services.Events;

namespace Nop.Data
{
    /// <summary>Repository of one entity type</summary>
    public interface IRepository<T> where T : BaseEntity
    {
        IQueryable<T> Table { get; }
        Task<T> GetByIdAsync(int? id);
        Task InsertAsync(T entity, bool publishEvent = true);
        Task UpdateAsync(T entity, bool publishEvent = true);
        Task DeleteAsync(T entity, bool publishEvent = true);
        Task<int> DeleteAsync(Expression<Func<T, bool>> predicate);
        Task TruncateAsync();
    }

    /// <summary>Rows of one entity type, kept for the life of the process</summary>
    public class MemoryTable<T> where T : BaseEntity
    {
        public readonly List<T> Rows = new();
        public int LastId;
    }

    /// <summary>Repository over a <see cref="MemoryTable{T}"/> with identity ids</summary>
    public class MemoryRepository<T> : IRepository<T> where T : BaseEntity
    {
        private readonly MemoryTable<T> _table;
        private readonly IEventPublisher _eventPublisher;

        public MemoryRepository(MemoryTable<T> table, IEventPublisher eventPublisher)
        {
            _table = table;
            _eventPublisher = eventPublisher;
        }

        public IQueryable<T> Table
        {
            get
            {
                // Each read copies the row list but keeps the same entity objects, so editing a
                // queried entity changes the stored row at once, unlike nopCommerce, whose queries
                // build fresh objects from the database.
                lock (_table)
                    return _table.Rows.ToList().AsQueryable();
            }
        }

        public Task<T> GetByIdAsync(int? id)
        {
            lock (_table)
                return Task.FromResult(_table.Rows.FirstOrDefault(row => row.Id == id));
        }

        public async Task InsertAsync(T entity, bool publishEvent = true)
        {
            lock (_table)
            {
                entity.Id = ++_table.LastId;
                _table.Rows.Add(entity);
            }

            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityInsertedEvent<T>(entity));
        }

        /// <summary>
        /// publishEvent is ignored here and no updated event is raised, while nopCommerce publishes
        /// EntityUpdatedEvent.
        /// </summary>
        public Task UpdateAsync(T entity, bool publishEvent = true)
        {
            lock (_table)
            {
                var index = _table.Rows.FindIndex(row => row.Id == entity.Id);
                if (index >= 0)
                    _table.Rows[index] = entity;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// No deleted event is raised here, while nopCommerce publishes EntityDeletedEvent when
        /// publishEvent is set.
        /// </summary>
        public Task DeleteAsync(T entity, bool publishEvent = true)
        {
            lock (_table)
                _table.Rows.RemoveAll(row => row.Id == entity.Id);
            return Task.CompletedTask;
        }

        public Task<int> DeleteAsync(Expression<Func<T, bool>> predicate)
        {
            var match = predicate.Compile();
            lock (_table)
                return Task.FromResult(_table.Rows.RemoveAll(row => match(row)));
        }

        public Task TruncateAsync()
        {
            lock (_table)
                _table.Rows.Clear();

            return Task.CompletedTask;
        }
    }
}

namespace Nop.Data.Mapping
{
    /// <summary>Table and column names that differ from the entity names</summary>
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    /// <summary>Table names from every <see cref="INameCompatibility"/> of the loaded assemblies</summary>
    public static class NameCompatibilityManager
    {
        private static readonly Lazy<Dictionary<Type, string>> TableNames = new(() => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .Where(type => typeof(INameCompatibility).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
            .SelectMany(type => ((INameCompatibility)Activator.CreateInstance(type)).TableNames)
            .ToDictionary(pair => pair.Key, pair => pair.Value));

        public static string GetTableName(Type type) => TableNames.Value.GetValueOrDefault(type) ?? type.Name;
    }
}

namespace Nop.Data.Mapping.Builders
{
    /// <summary>Column mapping of one entity</summary>
    public abstract class NopEntityBuilder<T> where T : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter
    }

    /// <summary>Migration whose version is its date</summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// targetMigrationProcess is ignored here, while nopCommerce keeps it on the attribute.
        /// </summary>
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
        }
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>
        /// Creates the table of an entity: the Id as identity key, the columns of its builder, then a column
        /// for every other property of a plain type
        /// </summary>
        public static void CreateTableIfNotExists<T>(this MigrationBase migration) where T : BaseEntity
        {
            var tableName = Mapping.NameCompatibilityManager.GetTableName(typeof(T));
            if (migration.Schema.Table(tableName).Exists())
                return;

            var table = (CreateTableExpressionBuilder)migration.Create.Table(tableName);
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            var builderType = typeof(T).Assembly.GetTypes()
                .FirstOrDefault(type => typeof(Mapping.Builders.NopEntityBuilder<T>).IsAssignableFrom(type) && !type.IsAbstract);
            if (builderType != null)
                ((Mapping.Builders.NopEntityBuilder<T>)Activator.CreateInstance(builderType)).MapEntity(table);

            var mapped = table.Expression.Columns.Select(column => column.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Only int, bool, DateTime and string properties get a column here; decimal, Guid,
            // nullable and other types get none, while nopCommerce maps those too.
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && !mapped.Contains(p.Name)))
            {
                var type = property.PropertyType;
                if (type == typeof(int))
                    table.WithColumn(property.Name).AsInt32().NotNullable();
                else if (type == typeof(bool))
                    table.WithColumn(property.Name).AsBoolean().NotNullable();
                else if (type == typeof(DateTime))
                    table.WithColumn(property.Name).AsDateTime2().NotNullable();
                else if (type == typeof(string))
                    table.WithColumn(property.Name).AsString(int.MaxValue).Nullable();
            }
        }
    }
}
