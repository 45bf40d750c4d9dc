/*
 * Returns the second dot-separated segment of an identifier string, or an empty string when it
 * contains no dot.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Linq;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class modelidfromfullid : CustomFunctionBase
    {
        public modelidfromfullid(FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "string" })
        { }

        public override object evaluate()
        {
            string[] idParts = ((string)parameters[0]).Split('.');
            // For example, "a.b.c" returns "b", while "abc" returns "".
            if (idParts != null && idParts.Count() > 1)
            {
                return idParts[1];
            }
            else
            {
                return "";
            }
        }
    }
}
