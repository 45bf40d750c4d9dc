using System;
using System.Collections.Generic;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// This function goes through given value array and for each item in the array executes expression given as parameter. Optionally, additional arguments
    /// can be given, which are passed to the expression.
    /// </summary>
    public class loop : CustomFunctionBase
    {
        /// <summary>
        /// Parameter 1 is the expression text, evaluated once per item. It is not declared in the
        /// types list.
        /// </summary>
        public loop(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "object[]" })
        { }

        public override object evaluate()
        {
            Object[] array = (Object[])parameters[0];
            if (array == null) return null;

            Object resultVal = null;
            for (int i = 0; i < array.Length; i++)
            {
                var additionalParameters = new Dictionary<string, object>();
                additionalParameters.Add("index", i);
                additionalParameters.Add("previousresult", resultVal);
                additionalParameters.Add("value", array[i]);
                // Extra parameters are exposed as argument1, argument2 and so on. For example,
                // parameters[2] becomes argument1.
                for (int j = 2; j < parameters.Length; j++)
                {
                    additionalParameters.Add("argument" + (j-1), parameters[j]);
                }
                // Each iteration parses the expression again. Only the last result is returned.
                resultVal = context.getExpressionEngine().evaluateExpressionAsObject((string)parameters[1], additionalParameters);
            }
            return resultVal;
        }
    }
}
