using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Custom user-defined function implementation.
    ///
    /// Usage: Except(*DataSet, *ExceptDataSet)
    /// </summary>
    public class except : CustomFunctionBase
    {
        public except(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] {"DataSet", "DataSet"})
        {
        } // Constructor

        /// <summary>
        /// Evaluates this instance.
        /// </summary>
        /// <returns></returns>
        public override object evaluate()
        {
            DataSet dsInput = (DataSet) parameters[0];
            DataSet dsExcept = (DataSet) parameters[1];
            // A null except set leaves the input as it is, while a null input gives null even when
            // there is an except set.
            if (dsExcept == null)
                return dsInput;
            if (dsInput == null)
                return null;

            // Column equality is checked before reordering, and a mismatch throws instead of
            // returning the input.
            if (!dsInput.containsSameColumns(dsExcept))
                throw new Exception("Datasets don't contain same columns in Except function");
            // Change row order in dataset which is excepted by other to be same as that it is excepted.
            dsExcept = dsExcept.reorderRows(dsInput);
            DataSet ds = new DataSet(dsInput.getColumns());
            for (int i = 0; i < dsInput.rowsCount(); i++)
            {
                DataSetRow dsRow = dsInput.getRow(i);
                // Every input row not found in the except set is kept, so duplicate input rows
                // that have no match all survive.
                if (!dsExcept.contains(dsRow))
                {
                    dsRow.copyRow(ds);
                }
            }
            return ds;
        } // evaluate()
    } // class except
} // SELVANO.SELVANOSuite.NCalc
