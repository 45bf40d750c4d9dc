using System;
using SELVANO.SELVANOSuite.NCalc;


namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    /// <summary>
    /// Interface for accessing particular system resources. The implementations may differ depending 
    /// on the runtime environment (web service or wpf client). So the IContextManager and its services
    /// an be interfaces instead of classes.
    /// </summary>
    public interface IContextManager : IDisposable
    {
        /// <summary>
        /// Version of the expression language, kept separate from the application version on the
        /// next line.
        /// </summary>
        string getExpressionLanguageVersion();
        String getApplicationVersion();
        IWebServiceClient getWebServiceClient();
        IModellingClient getModellingClient();
        IMetricsClient getMetricsClient();
        ExpressionEngine getExpressionEngine();
        ILogger getLogger();
        /// <summary>
        /// Three lookup variants that differ in how missing or empty settings are handled;
        /// WebServiceClient uses the mandatory one for the address in its error message.
        /// </summary>
        string getMandatoryNotEmptyApplicationSetting(string settingName);
        string getMandatoryApplicationSetting( string settingName );
        string getOptionalApplicationSetting( string settingName );
        void setApplicationSetting(string name, string value);

        string removeInvalidFileNameChars(string input);
        string removeInvalidXMLChars(string input);
        

    }
}
