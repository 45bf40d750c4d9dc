using System;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Custom NCalc function that implements Switch function. Takes at least 4 parameters in (first parameter is always
/// compared with second parameter, and if these values are equal 3rd parameter is returned; otherwise 4th parameter is returned)
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Parameters are the value to test, then pairs of candidate and result, then a final default.
    /// For example, (x, 1, "a", 2, "b", "z") returns "b" when x equals 2.
    /// </summary>
    public class switchcase : CustomFunctionBase
    {
        public switchcase(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 3, new string[] { "object", "object", "object", "object" })
        {
        }

        public override object evaluate()
        {
             // An odd count means the default is missing, so the call throws. Candidates use
             // compareObjects, which throws when the two values have different types.
             if(parameters.Length % 2 == 1)
                throw new Exception("Number of parameters don't match - it must be an equal number (4, 6, 8, ...)");
            
            object mainValue = parameters[0];
            object elsevalue = parameters[parameters.Length - 1];

            for (int parameterId = 1; parameterId < (parameters.Length - 1); parameterId += 2)
                if (DataSetRow.compareObjects(mainValue, parameters[parameterId]) == 0)
                    return parameters[parameterId + 1];
            return elsevalue;
        }
    }
}
