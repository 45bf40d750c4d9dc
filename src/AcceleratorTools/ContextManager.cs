/*
 * Builds the shared application context. The constructor fills missing settings with defaults,
 * then checks the security and authentication mode strings and maps them to enum values. It then
 * creates the web service, modelling and metrics clients, the expression engine and the logger,
 * passing this instance to each. Other code reaches those services and the settings through the
 * getters, and the custom functions use the context to read settings and evaluate expressions. All
 * settings live in one dictionary, which the caller passes in and setApplicationSetting can change
 * later. Dispose releases the clients and the logger.
 */
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;
using SELVANO.SELVANOSuite.NCalc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Every setting lookup goes to one dictionary, and every setting is keyed by a lowercase name.
    /// The dictionary's key comparison is whatever the caller's dictionary uses, so with the
    /// default comparer a key such as "WCFSecurityMode" would not be found.
    /// </summary>
    public class ContextManager : IContextManager, IDisposable
    {
        protected ILogger logger;
        protected IWebServiceClient webServiceClient;
        protected IModellingClient modellingClient;
        protected IMetricsClient metricsClient;
        protected ExpressionEngine expressionEngine;
        protected Dictionary<string, string> applicationParameters;
        public static string EXPRESSION_LANGUAGE_VERSION = "1.6.0 (1.1.2016)";
        private static string WEB_SERVICE_ENDPOINT_NAME = "WSHttpBinding_IService";
        /// <summary>
        /// Each row is a name and a default value. A default is added only when the caller did not
        /// supply that key. Because even the empty defaults create the key,
        /// getMandatoryApplicationSetting never throws for these eight names after construction,
        /// although getMandatoryNotEmptyApplicationSetting still can.
        /// </summary>
        private string[,] DEFAULT_PARAMETERS = {
            { "applicationversion", "not defined" },
            { "wcfsecuritymode", "none" },
            { "qprauthenticationmode", "password" },
            { "solutionspecificcustomfunctionsnamespace", "" },
            { "username", "" },
            { "password", "" },
            { "webservicesessionid", "" },
            { "qprwebserviceaddress", "" }
        };
        /// <summary>
        /// Each character in this string is removed by removeInvalidFileNameChars. The doubled
        /// quote inside the verbatim literal stands for one double-quote character.
        /// </summary>
        private static string ILLEGAL_CHARACTERS_IN_FILENAMES = @"/\?*:|""<>";

        /// <summary>
        /// Initializes application context by given application parameters.
        /// </summary>
        /// <param name="applicationParameters">Application parameters</param>
        public ContextManager(Dictionary<string, string> applicationParameters)
        {
            logger = null;
            webServiceClient = null;
            modellingClient = null;
            metricsClient = null;
            expressionEngine = null;

            int i;
            WCFSecurityMode wcfsecuritymode;
            SELVANOAuthenticationMode qprauthenticationmode;

            // The caller's dictionary is used directly rather than copied, so the defaults added
            // below and any later setApplicationSetting calls also change the caller's dictionary.
            this.applicationParameters = applicationParameters;
            // Length on a two-dimensional array counts every cell, so the eight rows of two cells
            // give 16, and halving gives the row count of 8.
            for (i = 0; i < DEFAULT_PARAMETERS.Length / 2; i++)
            {
                if (!this.applicationParameters.ContainsKey(DEFAULT_PARAMETERS[i, 0]))
                {
                    this.applicationParameters.Add(DEFAULT_PARAMETERS[i, 0], DEFAULT_PARAMETERS[i, 1]);
                }
            }
            // The comparison is made on the lowercased value, so "Message" or "NONE" pass. The
            // original spelling is kept in the dictionary and appears in the error text.
            if (!new string[] { "none", "message", "transport", "transportwithmessagecredential", "notconfigured" }.Contains(getMandatoryApplicationSetting("wcfsecuritymode").ToLower()))
            {
                throw new Exception("wcfsecuritymode is not configured properly. It must be one of following: none, message, transport, transportwithmessagecredential, notconfigured. Found value is " + getMandatoryApplicationSetting("wcfsecuritymode"));
            }
            // "notconfigured" has no case of its own and is handled by the default branch. Any
            // other value was already rejected by the check above.
            switch (getMandatoryApplicationSetting("wcfsecuritymode").ToLower())
            {
                case "none": wcfsecuritymode = WCFSecurityMode.none;  break;
                case "message": wcfsecuritymode = WCFSecurityMode.message; break;
                case "transport": wcfsecuritymode = WCFSecurityMode.transport; break;
                case "transportwithmessagecredential": wcfsecuritymode = WCFSecurityMode.transportwithmessagecredential; break;
                default: wcfsecuritymode = WCFSecurityMode.notconfigured; break;
            }
            if (!new string[] { "password", "windows", "passedsession", "fixedcredentials" }.Contains(getMandatoryApplicationSetting("qprauthenticationmode").ToLower()))
            {
                throw new Exception("qprauthenticationmode is not configured properly. It must be one of following: password, windows, passedsession, fixedcredentials. Found value is " + getMandatoryApplicationSetting("qprauthenticationmode"));
            }
            switch (getMandatoryApplicationSetting("qprauthenticationmode").ToLower())
            {
                case "password": qprauthenticationmode = SELVANOAuthenticationMode.password; break;
                case "windows": qprauthenticationmode = SELVANOAuthenticationMode.windows; break;
                case "passedsession": qprauthenticationmode = SELVANOAuthenticationMode.passedsession; break;
                default: qprauthenticationmode = SELVANOAuthenticationMode.password; break;
            }
            // Windows authentication is refused together with security mode none or transport. It
            // is checked only after both strings have been validated and mapped.
            if (qprauthenticationmode == SELVANOAuthenticationMode.windows && (wcfsecuritymode == WCFSecurityMode.none || wcfsecuritymode == WCFSecurityMode.transport))
            {
                throw new Exception("When qprauthenticationmode is \"windows\", wcfsecuritymode must be \"message\".");
            }
            // The clients and the expression engine are created before the logger. While they are
            // being constructed, getLogger still returns null.
            webServiceClient = new WebServiceClient(this,
                                                    wcfsecuritymode, qprauthenticationmode,
                                                    getMandatoryApplicationSetting("webservicesessionid"),
                                                    getMandatoryApplicationSetting("qprwebserviceaddress"),
                                                    getMandatoryApplicationSetting("username"),
                                                    getMandatoryApplicationSetting("password"),
                                                    WEB_SERVICE_ENDPOINT_NAME);
            modellingClient = new ModellingClient(this);
            metricsClient = new MetricsClient(this);
            expressionEngine = new ExpressionEngine(this, getMandatoryApplicationSetting("solutionspecificcustomfunctionsnamespace"));
            logger = new MemoryLogger(this);
        }
        public ILogger getLogger()
        {
            return logger;
        }
        public IWebServiceClient getWebServiceClient()
        {
            return webServiceClient;
        }
        public ExpressionEngine getExpressionEngine()
        {
            return expressionEngine;
        }
        public IModellingClient getModellingClient()
        {
            return modellingClient;
        }
        public IMetricsClient getMetricsClient()
        {
            return metricsClient;
        }
        /// <summary>
        /// Returns given application configuration setting. If setting doesn't exist an exception is thrown.
        /// Cannot be null e.g. empty.
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public string getMandatoryNotEmptyApplicationSetting(string settingName)
        {
            // Both a missing key and a present but null or empty value cause an exception. The
            // missing key throws from getMandatoryApplicationSetting with its own message.
            string value = getMandatoryApplicationSetting(settingName);
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception("Setting \"" + settingName + "\" is empty although it must contain a value.");
            }
            return value;
        }
        /// <summary>
        /// Returns given application configuration setting. If setting doesn't exist an exception is thrown.
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public string getMandatoryApplicationSetting(string settingName)
        {
            // The key check happens first, so a missing setting gives a descriptive message
            // instead of the dictionary's KeyNotFoundException.
            if (!applicationParameters.ContainsKey(settingName))
            {
                throw new Exception("Setting \"" + settingName + "\" is not found. This is probably an error in the application configuration.");
            }
            return applicationParameters[settingName];
        }
        /// <summary>
        /// Returns given application configuration setting. May return null if settin is not defined.
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public string getOptionalApplicationSetting(string settingName)
        {
            // A key that is present but holds null also returns null, so callers cannot tell it
            // apart from a missing key.
            if (applicationParameters.ContainsKey(settingName))
            {
                return applicationParameters[settingName];
            }
            return null;
        }
        /// <summary>
        /// Sets or overrides application setting.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void setApplicationSetting(string name, string value)
        {
            // The indexer adds a new key or replaces an existing one. Because the dictionary is
            // the caller's own object, the caller sees the change too.
            applicationParameters[name] = value;
        }
        /// <summary>
        /// Returns version of this application.
        /// </summary>
        /// <returns></returns>
        public string getApplicationVersion()
        {
            // The indexer is used directly, because the constructor guarantees this key through
            // DEFAULT_PARAMETERS.
            return applicationParameters["applicationversion"];
        }
        /// <summary>
        /// Returns version of expression language.
        /// </summary>
        /// <returns></returns>
        public string getExpressionLanguageVersion()
        {
            return EXPRESSION_LANGUAGE_VERSION;
        }
        /// <summary>
        /// Removes all the chars that cannot be used in file names.
        /// </summary>
        /// <returns></returns>
        public string removeInvalidFileNameChars(string input)
        {
            // Null input is returned as null rather than as an empty string.
            if (input == null) return null;
            string result = "";
            // Each character is turned into a one-character string and looked up in
            // ILLEGAL_CHARACTERS_IN_FILENAMES. For example, "a:b?.txt" becomes "ab.txt", while
            // dots and spaces are kept.
            for (int i = 0; i < input.Length; i++)
            {
                if (!ILLEGAL_CHARACTERS_IN_FILENAMES.Contains(Convert.ToString(input[i])))
                {
                    result += input[i];
                }
            }
            return result;
        }
        /// <summary>
        /// Removes all the chars that cannot be used in XML.
        /// </summary>
        /// <returns></returns>
        public string removeInvalidXMLChars(string input)
        {
            return Regex.Replace(input, @"[\u0000-\u0008\u000B\u000C\u000E-\u001F]", "");
        }

        /// <summary>
        /// The three clients are disposed in creation order, then the logger. Disposing the logger
        /// last leaves it available while the clients shut down.
        /// </summary>
        public void Dispose()
        {
            webServiceClient.Dispose();
            modellingClient.Dispose();
            metricsClient.Dispose();
            logger.Dispose();
        }
    }
}
