/*
 * Returns true when the single argument is null or when no parameter array is present, and false
 * otherwise.
 */
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class isnull : CustomFunctionBase
    {
        public isnull(FunctionArgs args, IContextManager context)
            : base(args, context, 1, new string[] { "object" })
        {

        }

        public override object evaluate()
        {
            return parameters == null || parameters[0] == null;
        }
    }
}
