/*
 * Returns the last position of a substring, using the current culture's comparison. int.MinValue
 * marks that no start index was given. "a.b.c" with "." gives 3, and with start 2 the backward
 * search gives 1.
 */
using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns the last index of given substring in given string value
    /// </summary>
    public class lastindexof : CustomFunctionBase
    {
        public lastindexof(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "string", "string", "int" }) { }

        public override object evaluate()
        {
            String inputstr = (String)parameters[0];
            String searchstr = (String)parameters[1];
            int index = int.MinValue;
            // A missing or null third argument keeps the marker, so the whole string is searched.
            if (parameters.Length > 2 && parameters[2] != null)
            {
                index = Convert.ToInt32(parameters[2]);
            }
            if (index == int.MinValue)
            {
                return inputstr.LastIndexOf(searchstr);
            }
            else
            {
                return inputstr.LastIndexOf(searchstr, index);
            }
        }
    }
}
