/*
 * Concatenates arrays without removing duplicates, so [1,2] and [2] give [1,2,2]. Two arguments
 * join two arrays. Any other count flattens the first argument, an array of arrays, by one level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Combines two arrays as a new array.
    /// </summary>
    public class arrayunion : CustomFunctionBase
    {
        /// <summary>
        /// The arguments given, before the base pads the parameters to two.
        /// </summary>
        private int numberOfArguments;

        public arrayunion(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "object[]", "object[]" }) { numberOfArguments = args.Parameters.Length; }

        public override object evaluate()
        {
            // The count comes from the raw NCalc arguments, so anything other than exactly two,
            // including three, takes the array-of-arrays path and reads only the first argument.
            if (numberOfArguments == 2)
            {
                // Two array parameters version
                Object[] array1 = (Object[])parameters[0];
                Object[] array2 = (Object[])parameters[1];
                // If either array is null, the other is returned as it is.
                if (array1 == null) return array2;
                if (array2 == null) return array1;
                List<Object> union = array1.ToList();
                foreach (Object obj in array2.ToList())
                {
                    union.Add(obj);
                }
                return union.ToArray();
            }
            else
            {
                // Array of arrays version
                Object[] arrays = (Object[])parameters[0];
                // A null or empty outer array gives a new empty array, not null.
                if (arrays == null || arrays.Count() == 0) return new List<Object>().ToArray();

                List<Object> union = new List<object>();
                foreach (Object array in arrays)
                {
                    // Null or empty inner arrays are skipped; an inner element that is not an
                    // object array throws InvalidCastException in the cast.
                    if (array == null || ((Object[]) array).Count() == 0) continue;
                    foreach (Object obj in ((Object[]) array).ToList())
                    {
                        union.Add(obj);
                    }
                }
                return union.ToArray();
            }
        }
    }
}
