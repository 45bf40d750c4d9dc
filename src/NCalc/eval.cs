using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Evaluates given expression by replacing its arguments with the given arguments
    /// Arguments can be referred in expression with names argument2, argument3, ..., argumentN where N is the position of the argument in the function call
    /// Example: Eval('argument2 + argument3', 5, 10) returns 15
    /// </summary>
    public class eval : CustomFunctionBase
    {

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public eval(FunctionArgs args, IContextManager context)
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
            // Parameter 0 is the expression text, and the remaining parameters become its
            // arguments.
            string newExpression = (string)parameters[0];
            // A null or empty expression is returned unchanged and is never sent to the engine.
            if (String.IsNullOrEmpty(newExpression)) return newExpression; //If expression was empty return it as was
            Dictionary<string, object> dict = new Dictionary<string, object>(); //Create argument dictionary
            for (int i = 1; i < parameters.Length; i++)
            {
                // Names follow the call position, so parameters[1] becomes argument2. For example,
                // Eval('argument2 + argument3', 5, 10) binds argument2=5 and argument3=10.
                dict["argument" + (i + 1)] = parameters[i]; //Add argument to dictionary
            }
            object evalResult = null;
            try
            {
                //Evaluate the given expression by using it and argument dictionary in evaluateExpressionAsObject
                evalResult = context.getExpressionEngine().evaluateExpressionAsObject(newExpression, dict);
            }
            catch (Exception ex)
            {
                //Custom exception message only if error occured
                throw new Exception("Error in function Eval when evaluating expression: " + newExpression, ex);
            }
            // Failures from the engine are rethrown with the expression text added, and the
            // original exception is kept as the inner exception.
            return evalResult;
        }
        #endregion

    }
}
