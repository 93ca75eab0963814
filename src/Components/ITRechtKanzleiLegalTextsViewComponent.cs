using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Models;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Topics;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Components
{
    /// <summary>
    /// Renders the official legal text PDF link above a topic holding a verified
    /// Rechtstexte Manager legal text.
    /// </summary>
    [ViewComponent(Name = "ITRechtKanzleiLegalTexts")]
    public class ITRechtKanzleiLegalTextsViewComponent : NopViewComponent
    {
        private readonly ILegalTextService _legalTextService;
        private readonly ILegalTextsApiService _apiService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;

        public ITRechtKanzleiLegalTextsViewComponent(ILegalTextService legalTextService,
            ILegalTextsApiService apiService,
            ISettingService settingService,
            IStoreContext storeContext,
            IWorkContext workContext)
        {
            _legalTextService = legalTextService;
            _apiService = apiService;
            _settingService = settingService;
            _storeContext = storeContext;
            _workContext = workContext;
        }

        /// <summary>
        /// Invokes the public view component for a legal text topic.
        /// </summary>
        /// <param name="widgetZone">Widget zone, unused here</param>
        /// <param name="additionalData">Topic model passed by nopCommerce</param>
        /// <returns>The rendered view, or empty content when no verified PDF exists</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (!(additionalData is TopicModel topicModel) || topicModel.Id <= 0)
                return Content(string.Empty);

            var store = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<ITRechtKanzleiLegalTextsSettings>(store.Id);
            if (!settings.Enabled || !settings.ShowPdfLink)
                return Content(string.Empty);

            var workingLanguage = await _workContext.GetWorkingLanguageAsync();
            var legalTexts = await _legalTextService.GetLegalTextsByTopicAsync(store.Id, topicModel.Id);

            //the trust signal must refer to the language the visitor is seeing
            var legalText = legalTexts.FirstOrDefault(text => text.LanguageId == workingLanguage.Id && text.PdfDownloadId > 0);

            if (legalText is null)
                return Content(string.Empty);

            //do not show the header when the Rechtstext was changed since the last sync
            if (!string.IsNullOrEmpty(legalText.HtmlHash)
                && !string.Equals(ITRechtKanzleiLegalTextsDefaults.GetHtmlHash(topicModel.Body), legalText.HtmlHash, StringComparison.OrdinalIgnoreCase))
            {
                return Content(string.Empty);
            }

            //hide the link when the license check reports an error
            if (!string.IsNullOrEmpty(await _apiService.CheckLicenseAsync()))
                return Content(string.Empty);

            var pdfLinkModel = new PublicPdfLinkModel
            {
                Url = Url.RouteUrl(ITRechtKanzleiLegalTextsDefaults.DownloadRouteName,
                    new { type = ITRechtKanzleiLegalTextsDefaults.GetLtiTypeName(legalText.TextType), languageCode = workingLanguage.UniqueSeoCode }),
                Title = legalText.Title
            };

            return await base.ViewAsync(ITRechtKanzleiLegalTextsDefaults.GetViewPath("PDFLink"), pdfLinkModel);
        }
    }
}
