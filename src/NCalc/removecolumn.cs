/*
 * Returns a copy of a DataSet without one named column, keeping the remaining columns in their
 * original order. A null DataSet gives null, and an empty or null column name throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;




namespace SELVANO.SELVANOSuite.NCalc
{
    public class removecolumn : CustomFunctionBase
    {
        public removecolumn(FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "DataSet", "String" })
        { }

        public override object evaluate()
        {
            DataSet sourceDataSet = (DataSet)parameters[0];
            if (sourceDataSet == null) return null;
            List<string> targetColumns = new List<string>(sourceDataSet.getColumns());
            string columnNameToRemove = (string)parameters[1];
            if (string.IsNullOrEmpty(columnNameToRemove)) throw new Exception("Column name is not allowed to be empty in RemoveColumn");
            // List.Remove drops only the first matching name and does nothing when the name is
            // absent, in which case every column is kept.
            targetColumns.Remove(columnNameToRemove);

            DataSet resultDataSet = new DataSet(targetColumns.ToArray());

            for (int i = 0; i < sourceDataSet.rowsCount(); i++)
            {
                object[] sourceRow = sourceDataSet.getRow(i).getData();
                object[] targetRow = new object[targetColumns.Count];
                // j walks the source columns and k walks the target columns. Because the target
                // keeps source order minus one name, each source column either matches target[k]
                // and advances k, or is the removed column and is skipped. For example, removing B
                // from A,B,C copies A to 0, skips B, and copies C to 1.
                for (int j = 0, k = 0; j < sourceDataSet.columnsCount(); j++)
                {
                    if (k < targetColumns.Count && targetColumns[k] == sourceDataSet.getColumnName(j))
                    {
                        targetRow[k] = sourceDataSet.getCell(j, i);
                        k++;
                    }
                }
                resultDataSet.addRow(targetRow);
            }

            return resultDataSet;
        }
    }
}
