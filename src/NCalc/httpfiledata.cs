/*
 * Downloads the body at a URL as a byte array, using the process's default credentials. If the
 * request fails with a message containing "404" and an alternate URL is set, the alternate is
 * tried once. Any other failure, or a failed retry, is logged at information level and gives null.
 * The URLs are read from the evaluated parameters in the constructor, so evaluate only performs
 * the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Globalization;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns file data from an HTTP stream
    /// </summary>
    public class httpfiledata : CustomFunctionBase
    {
        private String url;
        private String alternateUrl = null;

        public httpfiledata(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "string", "string" })
        {
            url = Convert.ToString(parameters[0], CultureInfo.InvariantCulture);

            // The second argument is optional and only used for the retry.
            if (parameters.Length > 1)
            {
                alternateUrl = (String)parameters[1];
            }
        }

        public override object evaluate()
        {
            if (String.IsNullOrEmpty(url))
            {
                return null;
            }
            else
            {
                Byte[] content = null;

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

                        // The alternate request also uses default credentials, and its failure is
                        // not retried.
                        request = WebRequest.Create(alternateUrl);
                        request.Credentials = CredentialCache.DefaultCredentials;
                        response = request.GetResponse();
                    }

                    Stream stream = response.GetResponseStream();
                    using (response)
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // The whole body is buffered in memory; the response is closed even when
                        // reading it fails.
                        stream.CopyTo(memoryStream);
                        content = memoryStream.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so callers get null instead of an exception
                    // and must check for it.
                    context.getLogger().writeLog("Getting data using http failed. Url=\"" + url + "\", " + ex.Message, LogLevel.information);
                }

                return content;
            }
        }
    }
}
