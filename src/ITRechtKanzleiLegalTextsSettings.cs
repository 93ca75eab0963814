using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts
{
	/// <summary>
	/// Represents plugin settings
	/// </summary>
	public class ITRechtKanzleiLegalTextsSettings : ISettings
	{
		/// <summary>
		/// Gets or sets a value indicating whether the plugin is enabled
		/// </summary>
		public bool Enabled { get; set; }
		/// <summary>
		/// Gets or sets the Terms & Conditions page ID
		/// </summary>
		public int TermsTopicId { get; set; }
		/// <summary>
		/// Gets or sets the Privacy Policy page ID
		/// </summary>
		public int PrivacyTopicId { get; set; }
		/// <summary>
		/// Gets or sets the Cancellation/Withdrawal page ID
		/// </summary>
		public int WithdrawalTopicId { get; set; }
		/// <summary>
		/// Gets or sets the Imprint page ID
		/// </summary>
		public int ImprintTopicId { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the page title should be updated from the API result
		/// </summary>
		public bool UpdateTopicTitle { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether a topic should be published after import
		/// </summary>
		public bool PublishTopic { get; set; }
		/// <summary>
		/// Gets or sets the comma-separated list of two-letter country codes that are allowed/available.
		/// </summary>
		public string AllowedCountries { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether to show PDF download link on the Legal Text page
		/// </summary>
		public bool ShowPdfLink { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether to attach PDFs to order confirmation emails
		/// </summary>
		public bool AttachPdfToOrderEmail { get; set; }
		/// <summary>
		/// Gets or sets the API Enduser-Token.
		/// </summary>
		public string ApiToken { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether PDF downloads from TransferURL require HTTPS
		/// </summary>
		public bool RequireHttps { get; set; }
		/// <summary>
		/// Gets or sets a comma-separated list of hostnames allowed for PDF downloads from TransferURL.
		/// </summary>
		public string AllowedPdfHosts { get; set; }
		/// <summary>
		/// Gets or sets the number of older versions of each stored legal text to keep. Oldest excess versions are deleted.
		/// </summary>
		public int HistoryVersionsToKeep { get; set; }
		/// <summary>
		/// Gets or sets the number of days the API call log is kept. Older log rows are deleted.
		/// </summary>
		public int LogRetentionDays { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether to show the API request URL above legal text content boxes
		/// (read-only debug information).
		/// </summary>
		public bool showDebugInfo { get; set; }
        /// <summary>
        /// Gets or sets the license serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the plugin version (allows automatic updates)
        /// </summary>
        public int Version { get; set; }
    }
}
