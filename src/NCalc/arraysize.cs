/*
 * Returns the element count of an array, or -1 for null, so a missing array can be told apart from
 * an empty one.
 */
using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Counts the size of array.
    /// </summary>
    public class arraysize : CustomFunctionBase
    {

        public arraysize(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "object[]" }) { }

        public override object evaluate()
        {
            Object[] array = (Object[])parameters[0];
            if (array == null) return -1;
            return array.Length;
        }
    }
}
