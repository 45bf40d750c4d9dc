/*
 * Returns the fourth dot-separated segment of an identifier string, or an empty string when there
 * are fewer than four segments.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Linq;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class instanceidfromfullid : CustomFunctionBase
    {

        public instanceidfromfullid(FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "string" })
        { }

        public override object evaluate()
        {
            string[] idParts = ((string)parameters[0]).Split('.');
            // For example, "a.b.c.d.e" splits into five parts and returns "d", while "a.b.c"
            // returns "".
            if (idParts != null && idParts.Count() > 3)
            {
                return idParts[3];
            }
            else
            {
                return "";
            }
        }
    }
}
