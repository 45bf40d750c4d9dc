/*
 * Returns the position in the first array of the earliest-listed element of the second array that
 * occurs in it, or -1 when none occurs or either array is null.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Linq;
using System.Collections.Generic;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class indexofanyinarray : CustomFunctionBase
    {
        public indexofanyinarray(FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "object[]", "object[]" })
        {

        }

        public override object evaluate()
        {
            object[] arrayWhereToFind = (object[])parameters[0];
            object[] arrayToFind = (object[])parameters[1];
            if (arrayWhereToFind == null || arrayToFind == null) return -1;
            List<object> arrayWhereToFindList = arrayWhereToFind.ToList();
            for (int i = 0; i < arrayToFind.Length; i++)
            {
                // The candidates are tried in the order of the search list, not by position. For
                // example, with where=[a,b,c] and find=[c,a], the result is 2, found through c.
                if (arrayWhereToFindList.IndexOf(arrayToFind[i]) > -1) return arrayWhereToFindList.IndexOf(arrayToFind[i]);
            }
            return -1;
        }
    }
}
