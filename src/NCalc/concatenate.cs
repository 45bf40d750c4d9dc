/*
 * Joins the string form of each element with the separator between elements only, so [1,"a",null]
 * with "-" gives "1-a-". A null separator counts as empty and a null array gives "". Numbers are
 * formatted with the current culture.
 */
using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Concatenates values in array using separator as delimiter. Converts all values to strings.
    /// </summary>
    public class concatenate : CustomFunctionBase
    {
        
        public concatenate(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "object[]", "string" }) { }

        public override object evaluate()
        {
            Object[] array = (Object[])parameters[0];
            String separator = (String)parameters[1];
            if (separator == null) separator = "";
            if (array == null) return "";
            String result = "";
            for (int index = 0; index < array.Length; index++ )
            {
                // Convert.ToString turns a null element into an empty string.
                String val = Convert.ToString(array[index]);
                if (val == null) val = "";
                if (index == 0)
                {
                    result = val;
                }
                else
                {
                    result = result + separator + val;
                }
            }
            return result;
        }
    }
}
