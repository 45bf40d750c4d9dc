using System;
using System.Linq;
using NCalc;
using System.Globalization;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Checks if a string is convertible to double with invariant culture
    /// </summary>
    public class isnumeric : CustomFunctionBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>

        public isnumeric(FunctionArgs args, IContextManager context)
            : base(args, context, 1, "string")
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Evaluates the expression of this function
        /// </summary>
        /// <returns>the return data as boolean</returns>
        public override object evaluate()
        {
            // The input is cast as a string, so a non-string argument throws here instead of
            // returning false.
            string value = (string)parameters[0];
            double resultValue;
            // NumberStyles.Any also accepts thousands separators, currency symbols and exponents.
            // For example, "1,000" returns true.
            return Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out resultValue);
        }
        #endregion
    }
}
