using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Evaluates given expression by replacing its arguments with the given arguments where all the arguments have names
    /// Example: EvalWithNamedArguments('Variable1*Variable2', 'Variable1', 15, 'Variable2', 20) will return 15*20=300.
    /// </summary>
    public class evalwithnamedarguments : CustomFunctionBase
    {

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public evalwithnamedarguments(FunctionArgs args, IContextManager context)
            : base(args, context, 1, "string")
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
            // The expression plus name/value pairs always gives an odd count. For example, 5
            // parameters give 2 pairs, while 4 parameters would leave a name with no value.
            if (parameters.Length % 2 == 0) throw new Exception("Function EvalWithNamedArguments must have odd number of parameters");
            string newExpression = (string)parameters[0];
            if (String.IsNullOrEmpty(newExpression)) return newExpression; //If expression was empty return it as was
            Dictionary<string, object> dict = new Dictionary<string, object>(); //Create argument dictionary
            for (int i = 1; i < parameters.Length; i += 2)
            {
                object objName = parameters[i];
                // A name that is not a string is rejected rather than converted.
                if (!(objName is string)) throw new Exception("Argument names must be strings in function EvalWithNamedArguments");
                string argName = (string)objName;
                // Duplicate names throw instead of letting a later value silently overwrite an
                // earlier one.
                if (dict.ContainsKey(argName)) throw new Exception("There is already added an argument with name \"" + argName + "\" in function EvalWithNamedArguments");
                // i+1 stays in range because the odd-count check above guarantees every name has a
                // value after it.
                dict[argName] = parameters[i + 1]; //Add argument to dictionary
            }
            object evalResult = null;
            try
            {
                evalResult = context.getExpressionEngine().evaluateExpressionAsObject(newExpression, dict);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in function EvalWithNamedArguments when evaluating expression: " + newExpression, ex);
            }
            return evalResult;
        }
        #endregion
    }
}
