using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// LtI account as returned in a getaccountlist response.
    /// </summary>
    public class LtiAccount
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LtiAccount"/> class.
        /// </summary>
        public LtiAccount()
        {
            Locales = new List<string>();
            Countries = new List<string>();
        }

        /// <summary>
        /// Gets or sets the account ID.
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// Gets or sets the account name.
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// Gets the locales supported by the account.
        /// </summary>
        public IList<string> Locales { get; }

        /// <summary>
        /// Gets the countries supported by the account.
        /// </summary>
        public IList<string> Countries { get; }
    }
}
