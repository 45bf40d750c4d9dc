using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Execute recursion
    /// </summary>
    public class executerecursion : CustomFunctionBase
    {
        #region Private fields

        /// <summary>
        /// List of traversed items which is used if excludeTraversed == true
        /// </summary>
        private List<object> traversedItems = new List<object>();
        /// <summary>
        /// Dictionary of additional arguments that will be evaluated from "argumentN" string where N is parameter index
        /// </summary>
        private Dictionary<string, object> additionalArguments = new Dictionary<string, object>();
        /// <summary>
        /// Expression which will be evaluated in return phase
        /// </summary>
        private string returnExpression = null;
        /// <summary>
        /// Expression which will be evaluated in recursion phase
        /// </summary>
        private string recursionExpression = null;
        /// <summary>
        /// Flag that tells if already visited (traversed) items will be skipped
        /// </summary>
        private bool excludeTraversed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public executerecursion(FunctionArgs args, IContextManager context)
            : base(args, context, 4, "string", "string", "object", "boolean")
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
            //Get parameters
            returnExpression = (string)parameters[0];
            recursionExpression = (string)parameters[1];
            object initialValue = parameters[2];
            // This cast throws if the fourth parameter is not a boolean.
            excludeTraversed = (bool)parameters[3];
            //Additional arguments (from index 4)
            for (int i = 4; i < parameters.Length; i++)
            {
                // Extra parameters are renumbered from 1, so parameters[4] becomes argument1.
                // These names differ from Eval's numbering.
                additionalArguments["argument" + (i - 3)] = parameters[i];
            }
            return executeRecursionStep(initialValue);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Executes a recursion step
        /// </summary>
        /// <param name="initialValue">an initial value for a recursion step</param>
        /// <returns>the return data</returns>
        private object executeRecursionStep(object initialValue)
        {

            // Child results are collected depth-first in the order the recursion expression
            // returns the children.
            List<object> recursionResults = new List<object>();
            //Recursion part

            //Create new argument list
            Dictionary<string, object> arguments = new Dictionary<string, object>();
            //Add current recursion step
            arguments.Add("currentrecursionstep", initialValue);
            foreach (string key in additionalArguments.Keys)
            {
                //Add all given additional arguments
                arguments.Add(key, additionalArguments[key]);
            }
            // The recursion expression must return an object array. An empty array ends this
            // branch, and null or any other type throws.
            object[] recursionSteps = (object[])context.getExpressionEngine().evaluateExpressionAsObject(recursionExpression, arguments);
            //Do recursion step for all items in returned array
            for (int i = 0; i < recursionSteps.Length; i++)
            {
                //Skip previously traversed values if excludeTraversed is true
                if (excludeTraversed && traversedItems.Contains(recursionSteps[i])) continue;
                //Add item to traversed item list
                traversedItems.Add(recursionSteps[i]);
                //Execute recursion step for the item
                recursionResults.Add(executeRecursionStep(recursionSteps[i]));
            }

            // The return expression sees the child results as recursionresult and the current node
            // as currentrecursionstep, plus the extra arguments.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("recursionresult", recursionResults.ToArray());
            dictionary.Add("currentrecursionstep", initialValue);
            foreach (string key in additionalArguments.Keys)
            {
                //Add all given additional arguments
                dictionary.Add(key, additionalArguments[key]);
            }


            // The initial value is never added to the traversed list, so it can be visited again
            // as a child.
            return context.getExpressionEngine().evaluateExpressionAsObject(returnExpression, dictionary);
        }

        #endregion
    }
}
