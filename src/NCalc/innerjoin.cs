/*
 * Joins two DataSets by testing a boolean expression on every pairing of a left row with a right
 * row and keeping the pairs for which it is true. Result rows hold the left columns followed by
 * the right columns. Because the loops are nested, the expression is evaluated once per left row
 * per right row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;




namespace SELVANO.SELVANOSuite.NCalc
{
    public class innerjoin : CustomFunctionBase
    {
        public innerjoin(FunctionArgs args, IContextManager context)
            : base(args, context, 3, new string[] { "DataSet", "DataSet", "String" })
        { }

        public override object evaluate()
        {
            DataSet leftDataSet = (DataSet)parameters[0];
            DataSet rightDataSet = (DataSet)parameters[1];
            // A null input gives null rather than an empty DataSet.
            if (leftDataSet == null || rightDataSet == null) return null;
            string expressionString = (string)parameters[2];
            List<string> columnNames = new List<string>(leftDataSet.getColumns());
            columnNames.AddRange(rightDataSet.getColumns());
            // Column names become dictionary keys for the expression, so a name shared by both
            // sets is rejected here with the full column list.
            if (columnNames.Distinct().Count() < columnNames.Count()) throw new Exception("Datasets contains same columns in InnerJoin. Columns: " + string.Join(", ", columnNames.ToArray()));
            DataSet resultDataSet = new DataSet(columnNames.ToArray());

            for (int i = 0; i < leftDataSet.rowsCount(); i++)
            {
                for (int j = 0; j < rightDataSet.rowsCount(); j++)
                {
                    // A new dictionary for each pair binds every column name to that pair's cell
                    // values, so the expression refers to columns by name.
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    for (int k = 0; k < leftDataSet.columnsCount(); k++)
                    {
                        dictionary.Add(leftDataSet.getColumnName(k), leftDataSet.getCell(k, i));
                    }
                    for (int k = 0; k < rightDataSet.columnsCount(); k++)
                    {
                        dictionary.Add(rightDataSet.getColumnName(k), rightDataSet.getCell(k, j));
                    }

                    if (context.getExpressionEngine().evaluateExpressionAsBoolean(expressionString, dictionary))
                    {
                        // Left cells fill positions 0 to leftColumns-1 and right cells follow,
                        // matching the column order built above.
                        object[] newRow = new object[leftDataSet.columnsCount() + rightDataSet.columnsCount()];
                        for (int k = 0; k < leftDataSet.columnsCount(); k++)
                        {
                            newRow[k] = leftDataSet.getCell(k, i);
                        }
                        for (int k = 0; k < rightDataSet.columnsCount(); k++)
                        {
                            newRow[k + leftDataSet.columnsCount()] = rightDataSet.getCell(k, j);
                        }
                        resultDataSet.addRow(newRow);
                    }
                }
            }
            return resultDataSet;
        }
    }
}
