using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc {
	/// <summary>
	/// Custom user-defined function implementation.
	/// 
	/// Usage: ArrayWhere(*Array, *Filter[, *Parameter1[, *Parameter2[, *Parameter3[, *Parameter4]]]]) Returns filtered array of input array.
	/// 
	/// Where *Array is an object array(new implemented in expression evaluater when end result of a parameter is array, for example 
	///       when parameter is Split(data, ", ")) which will be filtered.
	/// *Filter is an expression written as string that determines the filter.
	///       Variables that can be used are:
	///       - item: Item in the current position of the iteration
	///       - index: Zero-based index of item position
	///       - argument1: First parameter of the ArrayWhere
	///       - argument2: Second parameter of the ArrayWhere
	///       - argument3: Third parameter of the ArrayWhere
	///       - argument4: Fourth parameter of the ArrayWhere
	/// </summary>
	public class arraywhere : CustomFunctionBase
	{
    private object[] inputArray;
    private string formula;
		public arraywhere( global::NCalc.FunctionArgs args, IContextManager context )
			: base( args, context, 2, new string[] { "object[]", "string"} )
		{
      // The array and filter are read once at construction, and evaluate reuses these values.
      inputArray = (object[])parameters[0];
      formula = (string)parameters[1];
    } // Constructor

    /// <summary>
    /// Evaluates this instance.
    /// </summary>
    /// <returns>Object Array</returns>
    public override object evaluate()
    {
      if (inputArray == null)
        return null;
      List<object> arrayOut = new List<object>();
      for (int i = 0; i < inputArray.Length; i++)
      {
        Dictionary<string, object> parameterToExpression = new Dictionary<string, object>();
        // The names item, index and argumentN are the variables available to the filter
        // expression.
        parameterToExpression.Add("item", inputArray[i]);
        parameterToExpression.Add("index", i);
        for (int j = 2; j < parameters.Length; j++)
        {
          // Extra parameters start at index 2, so parameters[2] becomes argument1.
          parameterToExpression.Add("argument" + (j - 1), parameters[j]);
        }
        // The filter is evaluated once per item; items keep their order, and null input gives null
        // rather than an empty array.
        if (context.getExpressionEngine().evaluateExpressionAsBoolean(formula, parameterToExpression))
        {
          arrayOut.Add(inputArray[i]);
        }
      }
      return arrayOut.ToArray();
    } // evaluate()
	} // class arraywhere
} // SELVANO.SELVANOSuite.NCalc
