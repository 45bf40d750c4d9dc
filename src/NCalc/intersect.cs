/*
 * Returns the intersection of two DataSets by calling DataSet.intersect on the left set with the
 * right set as argument; if either input is null the result is null.
 */
using SELVANO.SELVANOSuite.AcceleratorTools;
using NCalc;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class intersect : CustomFunctionBase
    {
        public intersect(FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "DataSet", "DataSet" })
        { }

        public override object evaluate()
        {
            DataSet leftDataset = (DataSet)parameters[0];
            DataSet rightDataset = (DataSet)parameters[1];
            if (leftDataset == null || rightDataset == null) return null;
            return leftDataset.intersect(rightDataset);
        }
    }
}
