/*
 * Keeps the elements of the first array that also occur in the second, in first-array order with
 * duplicates kept, so [1,2,2,3] and [2,3,4] give [2,2,3]. Matching uses Equals, so boxed values of
 * different numeric types do not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns intersection of two arrays as a new array.
    /// </summary>
    public class arrayintersect : CustomFunctionBase
    {
        
        public arrayintersect(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "object[]", "object[]" }) { }

        public override object evaluate()
        {
            Object[] array1 = (Object[])parameters[0];
            Object[] array2 = (Object[])parameters[1];
            // A null array on either side returns the other array unchanged rather than an empty
            // result.
            if (array1 == null) return array2;
            if (array2 == null) return array1;
            List<Object> intersection = new List<object>();
            for (int index = 0; index < array1.Length; index++ )
            {
                if (array2.Contains(array1[index])) intersection.Add(array1[index]);                
            }
            return intersection.ToArray();
        }
    }
}
