using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Expression Language version
    /// </summary>
    public class expressionlanguageversion : CustomFunctionBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public expressionlanguageversion(FunctionArgs args, IContextManager context)
            : base(args, context, 0)
        {
        }

        /// <summary>
        /// Evaluates the expression of this function
        /// </summary>
        /// <returns>the return data</returns>
        public override object evaluate()
        {
            // The version value comes from the context manager.
            return context.getExpressionLanguageVersion();
        }

    }
}
