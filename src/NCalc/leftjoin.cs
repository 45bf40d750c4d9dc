/*
 * Produces a left join by evaluating rightjoin through the expression engine with the two DataSets
 * swapped, so every row of this function's left input is kept. Because of the swap, result columns
 * list the right input's columns first and then the left input's. Any failure is rethrown with the
 * original exception as its inner exception.
 */
using System;
using System.Collections.Generic;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;




namespace SELVANO.SELVANOSuite.NCalc
{
    public class leftjoin : CustomFunctionBase
    {
        public leftjoin(FunctionArgs args, IContextManager context)
            : base(args, context, 3, new string[] { "DataSet", "DataSet", "string" })
        { }

        public override object evaluate()
        {
            DataSet leftDataSet = (DataSet)parameters[0];
            DataSet rightDataSet = (DataSet)parameters[1];
            string expr = (string)parameters[2];

            Dictionary<string, object> data = new Dictionary<string, object>();
            // Binding the right set under "leftDataSet" and the left set under "rightDataSet" is
            // what turns rightjoin into a left join.
            data.Add("leftDataSet", rightDataSet);
            data.Add("rightDataSet", leftDataSet);
            data.Add("expression", expr);
            object ret = null;
            try
            {
                ret = context.getExpressionEngine().evaluateExpressionAsObject("rightjoin([leftDataSet], [rightDataSet], [expression])", data);
            }
            catch (Exception e)
            {
                throw new Exception("Error in function LeftJoin when evaluating expression: rightjoin([leftDataSet], [rightDataSet], [expression])", e);
            }
            return ret;
        }
    }
}
