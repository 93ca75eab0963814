/*
 * Lets admins browse, open and delete stored legal-text log entries, and every action requires the
 * manage-settings permission. The list page is built by the model factory, and its grid then posts
 * to LogList, which returns the matching rows as JSON. View and Delete look up one entry through
 * the log service and send the user back to the list page when the entry does not exist.
 * DeleteSelected and ClearAll remove entries in bulk and answer with a JSON result flag instead of
 * a page. The license check only runs when the list page is opened.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Factories;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;

public partial class ITRechtKanzleiLegalTextsLogController : BaseAdminController
{
    #region Fields

    private readonly ILegalTextLogService _logService;
    private readonly ILegalTextsModelFactory _modelFactory;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly TestDataPlugin _testDataPlugin;

    #endregion

    #region Ctor

    public ITRechtKanzleiLegalTextsLogController(
        ILegalTextLogService logService,
        ILegalTextsModelFactory modelFactory,
        ILocalizationService localizationService,
        INotificationService notificationService,
        TestDataPlugin testDataPlugin)
    {
        _logService = logService;
        _modelFactory = modelFactory;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _testDataPlugin = testDataPlugin;
    }

    /// <summary>
    /// A non-empty license message is only shown as an error notification; it does not block the
    /// action, so the list page still renders.
    /// </summary>
    private async Task CheckLicenseAsync()
    {
        var message = await _testDataPlugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
            _notificationService.ErrorNotification(message);

    }

    #endregion

    #region Methods

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> List()
    {
        await CheckLicenseAsync();
        // An empty search model is passed in, and the factory fills in its defaults before the
        // view gets it.
        var model = await _modelFactory.PrepareLogSearchModelAsync(new Models.LegalTextLogSearchModel());
        return View(ITRechtKanzleiLegalTextsDefaults.GetViewPath(nameof(List)), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> LogList(Models.LegalTextLogSearchModel searchModel)
    {
        // The posted model holds the grid's paging and filter values, and the factory's result
        // goes back unchanged as JSON.
        var model = await _modelFactory.PrepareLogListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> View(int id)
    {
        var item = await _logService.GetByIdAsync(id);
        // An unknown id, such as an entry that was already deleted, leads back to the list instead
        // of to an error page.
        if (item == null)
            return RedirectToAction(nameof(List));

        var model = await _modelFactory.PrepareLogModelAsync(item);
        return View(ITRechtKanzleiLegalTextsDefaults.GetViewPath(nameof(View)), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Delete(int id)
    {
        var item = await _logService.GetByIdAsync(id);

        // An unknown id is ignored without any notification, but the user is still redirected to
        // the list.
        if (item != null)
        {
            await _logService.DeleteAsync(item);
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Nop.Admin.Common.Deleted"));
        }

        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
    {
        // A null or empty selection returns 204 and never reaches the service.
        if (selectedIds == null || !selectedIds.Any())
            return NoContent();

        await _logService.DeleteAsync(selectedIds.ToArray());
        return Json(new { Result = true });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> ClearAll()
    {
        // Every log entry is removed, with no filter applied.
        await _logService.ClearAsync();
        return Json(new { Result = true });
    }

    #endregion
}
