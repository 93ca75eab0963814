/*
 * Serves the admin pages for imported legal texts: the overview grid, the history search for one
 * topic, a single history entry, and the restore of that entry. The page actions first call
 * CheckLicenseAsync, which only adds an error notification and never blocks the page. DocumentList
 * and HistoryList return JSON from the model factory for the grids that Index and Search render.
 * Every action requires the manage-settings permission. Restore hands the work to the import
 * service and then redirects back to the history of the same topic, in the language the user came
 * from.
 */
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Factories;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Controllers;

/// <summary>
/// Imported legal texts, their history and the restore of an earlier version
/// </summary>
public partial class AdminITRechtKanzleiLegalTextsController : BaseAdminController
{
    #region Fields

    private readonly ILegalTextImportService _importService;
    private readonly ILegalTextService _legalTextService;
    private readonly ILegalTextsModelFactory _modelFactory;
    private readonly INotificationService _notificationService;
    private readonly TestDataPlugin _testDataPlugin;

    #endregion

    #region Ctor

    public AdminITRechtKanzleiLegalTextsController(
        ILegalTextImportService importService,
        ILegalTextService legalTextService,
        ILegalTextsModelFactory modelFactory,
        INotificationService notificationService,
        TestDataPlugin testDataPlugin)
    {
        _importService = importService;
        _legalTextService = legalTextService;
        _modelFactory = modelFactory;
        _notificationService = notificationService;
        _testDataPlugin = testDataPlugin;
    }

    /// <summary>
    /// Shows the licence message as an error notification when there is one. A null or empty
    /// message adds nothing, and the calling action continues either way.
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
    public virtual async Task<IActionResult> Index()
    {
        await CheckLicenseAsync();
        var model = new LegalTextDocumentSearchModel();
        model.SetGridPageSize();
        // HasTexts is true when GetAllLegalTextsAsync returns at least one record.
        model.HasTexts = (await _legalTextService.GetAllLegalTextsAsync()).Any();
        return View(ITRechtKanzleiLegalTextsDefaults.GetViewPath(nameof(Index)), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> DocumentList(LegalTextDocumentSearchModel searchModel)
    {
        return Json(await _modelFactory.PrepareDocumentListModelAsync(searchModel));
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Search(int topicId, int languageId)
    {
        await CheckLicenseAsync();
        // The search model starts with the topic and language from the query string, and the
        // factory then completes it for the view.
        var model = await _modelFactory.PrepareHistorySearchModelAsync(new LegalTextHistorySearchModel
        {
            TopicId = topicId,
            LanguageId = languageId
        });
        return View(ITRechtKanzleiLegalTextsDefaults.GetViewPath(nameof(Search)), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> HistoryList(LegalTextHistorySearchModel searchModel)
    {
        return Json(await _modelFactory.PrepareHistoryListModelAsync(searchModel));
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> History(int id, int returnLanguageId)
    {
        var history = await _legalTextService.GetHistoryByIdAsync(id);
        // An unknown id leads back to the overview instead of an empty page.
        if (history == null)
            return RedirectToAction(nameof(Index));

        var model = await _modelFactory.PrepareHistoryModelAsync(history);
        // ReturnLanguageId comes from the request, not from the history record. Restore takes the
        // same parameter to choose the language of its redirect to Search.
        model.ReturnLanguageId = returnLanguageId;
        return View(ITRechtKanzleiLegalTextsDefaults.GetViewPath(nameof(History)), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Restore(int id, int returnLanguageId)
    {
        // The history is loaded before RestoreAsync runs, and only to know its TopicId for the
        // redirect.
        var history = await _legalTextService.GetHistoryByIdAsync(id);
        // The id and the caller's IP address, which is null when unknown, go to the import
        // service. The success flag picks the kind of notification, and the returned message is
        // shown as it is.
        var (success, message) = await _importService.RestoreAsync(id, HttpContext.Connection.RemoteIpAddress?.ToString());
        if (success)
            _notificationService.SuccessNotification(message);
        else
            _notificationService.ErrorNotification(message);

        // Without a history record the topic is unknown, so the user lands on the overview.
        // Otherwise the user sees the history of that topic in the language they came from.
        return history == null
            ? RedirectToAction(nameof(Index))
            : RedirectToAction(nameof(Search), new { topicId = history.TopicId, languageId = returnLanguageId });
    }

    #endregion
}
