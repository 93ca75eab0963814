/*
 * Holds the filter values for the admin log search, together with the option lists shown for
 * store, result and text type. Paging fields come from BaseSearchModel.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;

/// <summary>
/// Represents a ITRecht legal text log search model
/// </summary>
public record LegalTextLogSearchModel : BaseSearchModel
{
    #region Ctor

    /// <summary>
    /// Starts each option list empty, so a new model carries empty lists rather than null ones.
    /// </summary>
    public LegalTextLogSearchModel()
    {
        AvailableStores = [];

        AvailableResults = [];

        AvailableTextTypes = [];
    }

    #endregion

    #region Properties

    /// <summary>
    /// Nullable so a date bound can be left blank; the DateNullable hint selects the editor
    /// template that allows an empty value.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Search.CreatedFrom")]
    [UIHint("DateNullable")]
    public DateTime? CreatedFrom { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Search.CreatedTo")]
    [UIHint("DateNullable")]
    public DateTime? CreatedTo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Fields.Store")]
    public int StoreId { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }

    /// <summary>
    /// Starts at -1 rather than 0, so a new search model carries -1 as its result filter until
    /// binding sets another value.
    /// </summary>
    private int _resultId = -1;
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Search.Result")]
    public int ResultId
    {
        get { return _resultId; }
        set { _resultId = value; }
    }
    public IList<SelectListItem> AvailableResults { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Log.Search.TextType")]
    public int TextTypeId { get; set; }
    public IList<SelectListItem> AvailableTextTypes { get; set; }

    #endregion
}
