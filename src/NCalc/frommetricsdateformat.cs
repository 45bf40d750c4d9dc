using System;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Converts a number to a date by adding number of days to 1899/12/30
    /// </summary>
    public class frommetricsdateformat : CustomFunctionBase
    {

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public frommetricsdateformat(FunctionArgs args, IContextManager context)
            : base(args, context, 1, "object")
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Evaluates the expression of this function
        /// </summary>
        /// <returns>the return data</returns>
        public override object evaluate()
        {
            double excelDate = Convert.ToDouble(parameters[0]);
            DateTime dt = new DateTime(1899, 12, 30);
            // The fractional part becomes the time of day. For example, 1.5 gives 1899-12-31
            // 12:00, and 0 gives 1899-12-30.
            return dt.AddDays(excelDate);
        }
        #endregion

    }
}
