/*
 * Returns the Content-Type header for a URL, trying an alternate URL once when the first request
 * fails with a message containing "404". An empty URL, or any failure (logged at information
 * level), gives "" rather than null.
 */
using System;
using System.Linq;
using System.Net;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Globalization;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns file data type by http HEAD request
    /// </summary>
    public class httpfilemediatype : CustomFunctionBase
    {
        private String url;
        private String alternateUrl = null;

        public httpfilemediatype(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 1, new String[] { "string", "string" })
        {
            this.url = Convert.ToString(parameters[0], CultureInfo.InvariantCulture);

            if (parameters.Length > 1)
            {
                alternateUrl = (String) parameters[1];
            }
        }

        public override object evaluate()
        {
            if (url == null || url == "") return "";
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Credentials = CredentialCache.DefaultCredentials;
                
                WebResponse response = null;
                try
                {
                    response = request.GetResponse();
                }
                catch (Exception ex)
                {
                    // Try to use alternate URL if 404 error is given
                    if (!ex.Message.Contains("404") || String.IsNullOrEmpty(alternateUrl)) throw ex;
               
                    request = WebRequest.Create(alternateUrl);
                    request.Credentials = CredentialCache.DefaultCredentials;
                    response = request.GetResponse();
                }
                
                // Close the response.
                String responseVal = response.ContentType;
                // The body is never read, so the response is closed explicitly to release the
                // connection.
                response.Close();
                return responseVal;
            }
            catch (Exception ex)
            {
                // The URL logged is always the first one, even when the alternate request failed.
                context.getLogger().writeLog("Getting file data type using http failed. Url=\"" + url + "\", " + ex.Message, LogLevel.information);
            }            
            return "";
        }
    }
}
