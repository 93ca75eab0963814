// Stand-in for nopCommerce (Nop.Core): the core types the plugin calls, in memory.
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    /// <summary>Base class of every entity</summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    /// <summary>Web helper</summary>
    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    /// <summary>Store context</summary>
    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    /// <summary>Work context</summary>
    public interface IWorkContext
    {
        Task<Language> GetWorkingLanguageAsync();
    }

    /// <summary>Common helper</summary>
    public static class CommonHelper
    {
        public static string EnsureMaximumLength(string str, int maxLength) =>
            string.IsNullOrEmpty(str) || str.Length <= maxLength ? str : str[..maxLength];
    }

    /// <summary>MIME types</summary>
    public static class MimeTypes
    {
        public const string TextPlain = "text/plain";
    }

    /// <summary>Paged list</summary>
    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
    }

    /// <summary>Paged list over an in-memory source</summary>
    public class PagedList<T> : List<T>, IPagedList<T>
    {
        /// <summary>
        /// Only TotalCount is kept here, while nopCommerce's PagedList also carries PageIndex,
        /// PageSize, TotalPages and the previous and next page flags.
        /// </summary>
        public PagedList(IEnumerable<T> source, int pageIndex, int pageSize)
        {
            var all = source.ToList();
            pageSize = Math.Max(1, pageSize);
            TotalCount = all.Count;
            AddRange(all.Skip((int)Math.Min(int.MaxValue, (long)Math.Max(0, pageIndex) * pageSize)).Take(pageSize));
        }

        public int TotalCount { get; }
    }

    /// <summary>Async helpers over queries and sequences</summary>
    public static class AsyncExtensions
    {
        /// <summary>
        /// The whole query is read into memory before paging here, whereas nopCommerce counts and
        /// pages in the database with Skip and Take.
        /// </summary>
        public static Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize) =>
            Task.FromResult<IPagedList<T>>(new PagedList<T>(source, pageIndex, pageSize));

        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => Task.FromResult(source.ToList());

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source) => Task.FromResult(source.FirstOrDefault());

        public static async IAsyncEnumerable<TResult> SelectAwait<T, TResult>(this IEnumerable<T> source, Func<T, Task<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}

namespace Nop.Core.Caching
{
    /// <summary>Cache key</summary>
    public class CacheKey
    {
    }

    /// <summary>Static cache: the stand-in keeps nothing, so removing is a no-op</summary>
    public interface IStaticCacheManager
    {
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    }

    public class StaticCacheManager : IStaticCacheManager
    {
        /// <summary>
        /// Nothing is cached in this stub, so removal does nothing; in nopCommerce it drops the
        /// entry built from the key and its parameters.
        /// </summary>
        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters) => Task.CompletedTask;
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>Marker of a settings class</summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Events
{
    /// <summary>Raised after an entity was inserted</summary>
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>File provider over the content root ("~/")</summary>
    public interface INopFileProvider
    {
        string MapPath(string path);
        bool DirectoryExists(string path);
        void DeleteDirectory(string path);
        void CreateDirectory(string path);
        string GetFileName(string path);
        string Combine(params string[] paths);
        Task WriteAllBytesAsync(string filePath, byte[] bytes);
    }

    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(string root) => _root = root;

        public string MapPath(string path) =>
            Path.Combine(_root, (path ?? string.Empty).Replace("~/", string.Empty).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        public bool DirectoryExists(string path) => Directory.Exists(path);
        public void DeleteDirectory(string path) => Directory.Delete(path, true);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public string GetFileName(string path) => Path.GetFileName(path);
        public string Combine(params string[] paths) => Path.Combine(paths);
        public Task WriteAllBytesAsync(string filePath, byte[] bytes) => File.WriteAllBytesAsync(filePath, bytes);
    }

    /// <summary>Startup of a plugin</summary>
    public interface INopStartup
    {
        void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration);
        void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>Engine: resolves services of the current request, else of the root</summary>
    public class EngineContext
    {
        public static EngineContext Current { get; } = new();

        public IServiceProvider ServiceProvider { get; set; }

        public T Resolve<T>() where T : class
        {
            var accessor = ServiceProvider.GetService(typeof(Microsoft.AspNetCore.Http.IHttpContextAccessor)) as Microsoft.AspNetCore.Http.IHttpContextAccessor;
            var provider = accessor?.HttpContext?.RequestServices ?? ServiceProvider;
            return (T)provider.GetService(typeof(T));
        }
    }
}

namespace Nop.Core
{
    /// <summary>Version of the shop</summary>
    public static class NopVersion
    {
        public const string FULL_VERSION = "4.90.0";
    }
}
