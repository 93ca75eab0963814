using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// Response of an LtI request.
    /// </summary>
    public class LtiResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LtiResponse"/> class.
        /// </summary>
        private LtiResponse()
        {
            Accounts = new List<LtiAccount>();
        }

        /// <summary>
        /// Gets the LtI error code (<see cref="LtiErrorCode.None"/> on success).
        /// </summary>
        public LtiErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Gets the LtI error message.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Gets the target URL of an uploaded PDF.
        /// </summary>
        public string TargetUrl { get; private set; }

        /// <summary>
        /// Gets the account list of a getaccountlist request.
        /// </summary>
        public IList<LtiAccount> Accounts { get; }

        /// <summary>
        /// Gets a value indicating whether the request was successful.
        /// </summary>
        public bool IsSuccess => ErrorCode == LtiErrorCode.None;

        /// <summary>
        /// Makes free text XML 1.0 compliant: only characters allowed by the XML
        /// specification are kept, so free-form values such as account names cannot
        /// break the response markup.
        /// </summary>
        /// <param name="text">Free text</param>
        /// <returns>XML 1.0 compliant text</returns>
        private static string XmlSafe(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            //surrogate pairs keep the code points beyond U+FFFF
            var builder = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var currentChar = text[i];
                if (char.IsHighSurrogate(currentChar) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    builder.Append(currentChar).Append(text[++i]);
                }
                else if (XmlConvert.IsXmlChar(currentChar))
                {
                    builder.Append(currentChar);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LtiResponse"/> class indicating success.
        /// </summary>
        /// <returns>Success response</returns>
        public static LtiResponse Success()
        {
            return new LtiResponse();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LtiResponse"/> class indicating an error.
        /// </summary>
        /// <param name="errorCode">LtI error code</param>
        /// <param name="message">LtI error message</param>
        /// <returns>Error response</returns>
        public static LtiResponse Error(LtiErrorCode errorCode, string message)
        {
            return new LtiResponse
            {
                ErrorCode = errorCode == LtiErrorCode.None ? LtiErrorCode.UnknownError : errorCode,
                ErrorMessage = message ?? string.Empty
            };
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LtiResponse"/> class as response
        /// of a getaccountlist request.
        /// </summary>
        /// <param name="accounts">Account list</param>
        /// <returns>Account list response</returns>
        public static LtiResponse AccountList(IEnumerable<LtiAccount> accounts)
        {
            var response = new LtiResponse();
            foreach (var account in accounts ?? Enumerable.Empty<LtiAccount>())
            {
                response.Accounts.Add(account);
            }

            return response;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LtiResponse"/> class as response
        /// of a successful push request carrying the target URL.
        /// </summary>
        /// <param name="targetUrl">Target URL of the uploaded PDF</param>
        /// <returns>Push response</returns>
        public static LtiResponse Push(string targetUrl)
        {
            return new LtiResponse { TargetUrl = targetUrl };
        }

        /// <summary>
        /// Creates the XML string of the response carrying the fixed LtI schema elements.
        /// Accounts and the target URL are written only in a success response, the target
        /// URL only when it is set.
        /// </summary>
        /// <param name="shopVersion">Version of the shop</param>
        /// <param name="modulVersion">Version of the module</param>
        /// <returns>XML response</returns>
        public string ToXml(string shopVersion, string modulVersion)
        {
            var document = new XElement(LtiDefaults.ResponseRoot);
            document.Add(new XElement(LtiDefaults.Status,
                IsSuccess ? LtiDefaults.StatusSuccess : LtiDefaults.StatusError));
            document.Add(new XElement(LtiDefaults.MetaShopVersion, XmlSafe(shopVersion)));
            document.Add(new XElement(LtiDefaults.MetaModulVersion, XmlSafe(modulVersion)));
            document.Add(new XElement(LtiDefaults.MetaShopSystem, LtiDefaults.ShopSystem));

            if (!IsSuccess)
            {
                document.Add(new XElement(LtiDefaults.Error, (int)ErrorCode));
                document.Add(new XElement(LtiDefaults.ErrorMessage, XmlSafe(ErrorMessage)));
            }

            if (IsSuccess && !string.IsNullOrEmpty(TargetUrl))
                document.Add(new XElement(LtiDefaults.TargetUrl, XmlSafe(TargetUrl)));

            if (IsSuccess)
            {
                foreach (var account in Accounts)
                {
                    var accountElement = new XElement(LtiDefaults.Account,
                        new XElement(LtiDefaults.AccountId, XmlSafe(account.AccountId)),
                        new XElement(LtiDefaults.AccountName, XmlSafe(account.AccountName)));

                    if (account.Locales.Any())
                    {
                        accountElement.Add(new XElement(LtiDefaults.Locales,
                            account.Locales.Select(locale => new XElement(LtiDefaults.Locale, XmlSafe(locale)))));
                    }

                    if (account.Countries.Any())
                    {
                        accountElement.Add(new XElement(LtiDefaults.Countries,
                            account.Countries.Select(country => new XElement(LtiDefaults.Country, XmlSafe(country)))));
                    }

                    document.Add(accountElement);
                }
            }

            return $"{new XDeclaration("1.0", "UTF-8", "yes")}\n{document.ToString(SaveOptions.None)}";
        }
    }
}
