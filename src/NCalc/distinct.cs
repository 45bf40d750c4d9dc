using System.Linq;
using System.Data;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Returns all distinct (exluding duplicates) rows from the dataset (Selvano data object)
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Duplicates are found with DataSetRow.Equals and GetHashCode, and the first occurrence is
    /// kept. A null dataset throws a NullReferenceException.
    /// </summary>
    public class distinct : CustomFunctionBase
    {
        public distinct(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 1, new string[] { "DataSet" })
        {
 
        }

        public override object evaluate()
        {
            DataSet data = (DataSet)parameters[0];

            return data.distinct();
        }
    }
}
