/*
 * Takes no arguments and returns null, giving expressions a way to write a null value.
 */
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class nullvalue : CustomFunctionBase
    {

        public nullvalue(FunctionArgs args, IContextManager context)
            : base(args, context, 0, new string[] { })
        { }

        public override object evaluate()
        {
           return null;
        }
    }
}
