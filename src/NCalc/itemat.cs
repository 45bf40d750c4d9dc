using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns an item in given array at given position.
    /// </summary>
    public class itemat : CustomFunctionBase
    {
        public itemat(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "object[]", "int" }) { }

        public override object evaluate()
        {
            Object[] array = (Object[])parameters[0];
            // The type check lets both 32- and 64-bit integers through, so the index is converted.
            int index = Convert.ToInt32(parameters[1]);
            if (index < 0 || array == null) return null;
            if (array.Length <= index) return null;
            return array[index];
        }
    }
}
