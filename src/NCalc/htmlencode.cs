using System;
using System.Net;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Encodes html which is stored to web serivce's object attribute
    ///
    /// Usage: 
    /// HtmlEncode(String)
    /// </summary>
    public class htmlencode : CustomFunctionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="htmlencode" /> class.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="context">The context.</param>
        public htmlencode(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "String" })
        {
        } // Constructor

        /// <summary>
        /// Evaluates this instance.
        /// </summary>
        /// <returns></returns>
        public override object evaluate()
        {
            string str = (string) parameters[0];
            // Null and empty strings are returned unchanged, so a null input stays null rather
            // than becoming an empty string.
            if (String.IsNullOrEmpty(str))
                return str;
            return WebUtility.HtmlEncode(str);
        } // evaluate()
    } // class htmlencode
} // namespace SELVANO.SELVANOSuite.NCalc
