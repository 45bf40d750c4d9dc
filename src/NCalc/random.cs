/*
 * Returns a double in the range [0, 1) from a new Random instance created on each call.
 */
using System;
using SELVANO.SELVANOSuite.AcceleratorTools;
using NCalc;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class random : CustomFunctionBase
    {

        public random(FunctionArgs args, IContextManager context)
            : base(args, context, 0, new string[] { })
        { }

        public override object evaluate()
        {
            Random r = new Random();
            return r.NextDouble();
        }
    }
}
