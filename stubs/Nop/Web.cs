// Stand-in for nopCommerce (Nop.Web, Nop.Web.Framework): the MVC base types, models, menu, warnings and widget zones the plugin uses.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Models
{
    public abstract record BaseNopModel
    {
    }

    public abstract record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    /// <summary>Paging of a grid (1-based page)</summary>
    public abstract record BaseSearchModel : BaseNopModel
    {
        public int Page => Length > 0 ? Start / Length + 1 : 1;
        public int PageSize => Length;
        public int Start { get; set; }
        public int Length { get; set; } = 15;

        /// <summary>
        /// This stub uses a fixed 15; nopCommerce takes the default grid page size from the admin
        /// area settings.
        /// </summary>
        public void SetGridPageSize() => SetGridPageSize(15);

        /// <summary>
        /// This stub ignores availablePageSizes; nopCommerce keeps it on the model as
        /// AvailablePageSizes.
        /// </summary>
        public void SetGridPageSize(int pageSize, string availablePageSizes = null)
        {
            Start = 0;
            Length = pageSize;
        }
    }

    public abstract record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    using Nop.Web.Framework.Models;

    public static class PagedListModelExtensions
    {
        /// <summary>Fills a grid model with one page of rows</summary>
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            var data = new List<TModel>();
            await foreach (var item in dataFillFunction())
                data.Add(item);
            listModel.Data = data;
            listModel.RecordsTotal = objectList.TotalCount;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>Display name read from a locale resource</summary>
    public class NopResourceDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }

        public override string DisplayName =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<ILocalizationService>()?.GetResourceAsync(ResourceKey).Result ?? ResourceKey;
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Refuses the action without the permission</summary>
    public class CheckPermissionAttribute : TypeFilterAttribute
    {
        public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter))
        {
            Arguments = [permissionSystemName];
        }

        private class CheckPermissionFilter : IAsyncAuthorizationFilter
        {
            private readonly string _permission;
            private readonly IPermissionService _permissionService;

            public CheckPermissionFilter(string permission, IPermissionService permissionService)
            {
                _permission = permission;
                _permissionService = permissionService;
            }

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await _permissionService.AuthorizeAsync(_permission))
                    context.Result = new ForbidResult();
            }
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public abstract class BaseRouteProvider
    {
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
        public Task<IViewComponentResult> ViewAsync<TModel>(string viewName, TModel model) =>
            Task.FromResult<IViewComponentResult>(View(viewName, model));
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public static string CustomerTopicDetailsBottom => "topic_page_after_body";
    }
}

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class HttpClientBuilderExtensions
    {
        /// <summary>The shop uses no proxy here</summary>
        public static IHttpClientBuilder WithProxy(this IHttpClientBuilder httpClientBuilder) => httpClientBuilder;
    }
}

namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; }
        public IList<AdminMenuItem> ChildNodes { get; set; } = new List<AdminMenuItem>();
    }
}

namespace Nop.Web.Framework.Events
{
    public class AdminMenuCreatedEvent
    {
        public AdminMenuCreatedEvent(Menu.AdminMenuItem rootMenuItem) => RootMenuItem = rootMenuItem;
        public Menu.AdminMenuItem RootMenuItem { get; }
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area(Nop.Web.Framework.AreaNames.ADMIN)]
    public abstract class BaseAdminController : Controller
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        CopyrightRemovalKey
    }

    public record SystemWarningModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}

namespace Nop.Web.Models.Topics
{
    public record TopicModel : Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string SeName { get; set; }
    }
}
