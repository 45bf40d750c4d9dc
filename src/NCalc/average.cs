/*
 * Averages a set of values by running the functions named "sum" and "count" through the expression
 * engine on the same FunctionArgs. The sum is read before the count call overwrites Result, and a
 * count of zero gives null.
 */
using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns average of given set of values.
    /// </summary>
    public class average : CustomFunctionBase
    {
        private global::NCalc.FunctionArgs arguments;

        public average(global::NCalc.FunctionArgs arguments, IContextManager context)
            : base(arguments, context, 1, new string[] { "object[]" })
        {
            this.arguments = arguments;
        }

        public override object evaluate()
        {
            // Get sum
            context.getExpressionEngine().customFunctions("sum", arguments);
            Double sum = (Double)arguments.Result;
            context.getExpressionEngine().customFunctions("count", arguments);
            int count = (int)arguments.Result;
            if (count == 0) return null;
            return sum / count;
        }
    }
}
