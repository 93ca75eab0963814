using System;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// Parsed LtI request.
    /// </summary>
    public class LtiRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LtiRequest"/> class.
        /// </summary>
        public LtiRequest()
        {
            Push = new LtiPushData();
        }

        /// <summary>
        /// Gets or sets the LtI API version of the request.
        /// </summary>
        public string ApiVersion { get; set; }

        /// <summary>
        /// Gets or sets the one-time API token.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether username and password were provided.
        /// </summary>
        public bool HasUserPass { get; set; }

        /// <summary>
        /// Gets or sets the LtI action of the request.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the LtI account ID of a verbose (version 2.0) request.
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// Gets or sets the test mode of the request (null for live mode).
        /// </summary>
        public string TestMode { get; set; }

        /// <summary>
        /// Gets or sets the document data of a push request.
        /// </summary>
        public LtiPushData Push { get; set; }

        /// <summary>
        /// Gets a value indicating whether the request is a test request.
        /// </summary>
        public bool IsTest => !string.IsNullOrEmpty(TestMode);

        /// <summary>
        /// Gets a value indicating whether the request is a dry run which must not
        /// consume the one-time ticket.
        /// </summary>
        public bool IsDryRun => IsTest && TestMode != LtiDefaults.TestModeWrite;
    }
}
