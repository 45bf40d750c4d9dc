/*
 * Returns the position of the first element equal to the value, compared with Equals, or -1 when
 * the value is absent or the array is null.
 */
using System;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns index of value in array.
    /// </summary>
    public class indexofinarray : CustomFunctionBase
    {
        public indexofinarray(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "object[]", "object" }) { }

        public override object evaluate()
        {
            Object[] array = (Object[])parameters[0];
            if (array == null) return -1;
            return array.ToList().IndexOf(parameters[1]);
        }
    }
}
