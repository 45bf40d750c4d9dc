using System;
using System.Net;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// UrlEncodes input string.
/// Accepts one string parameter and outputs the encoded string.
/// Null or empty input is returned as it is.
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// WebUtility.UrlEncode turns spaces into '+'.
    /// </summary>
    public class urlencode : CustomFunctionBase
    {
        public urlencode(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 1, new string[] { "string" })
        {
 
        }

        public override object evaluate()
        {
            // A parameter that is not a string throws InvalidCastException here.
            string s = (string)parameters[0];

            if (String.IsNullOrEmpty(s))
                return s;

            return WebUtility.UrlEncode(s);
        }
    }
}
