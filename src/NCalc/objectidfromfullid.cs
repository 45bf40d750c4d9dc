/*
 * Returns the third dot-separated segment of an identifier string, or an empty string when there
 * are fewer than three segments.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Linq;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class objectidfromfullid : CustomFunctionBase
    {

        public objectidfromfullid(FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "string" })
        { }

        public override object evaluate()
        {
            string[] idParts = ((string)parameters[0]).Split('.');
            // For example, "a.b.c.d" returns "c", while "a.b" returns "".
            if (idParts != null && idParts.Count() > 2)
            {
                return idParts[2];
            }
            else
            {
                return "";
            }
        }
    }
}
