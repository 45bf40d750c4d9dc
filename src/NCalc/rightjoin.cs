/*
 * Performs a right outer join. Every pair of left and right rows is tested with a boolean
 * expression, and each matching pair becomes a row of left cells followed by right cells.
 * Afterwards, each right row that matched nothing is appended once, with nulls in the left
 * columns. Matched rows come first in left-row order, followed by the unmatched right rows in
 * their own order. leftjoin reuses this function by swapping its inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class rightjoin : CustomFunctionBase
    {
        public rightjoin(FunctionArgs args, IContextManager context)
            : base(args, context, 3, new string[] { "DataSet", "DataSet", "string" })
        { }

        public override object evaluate()
        {
            DataSet leftDataSet = (DataSet)parameters[0];
            DataSet rightDataSet = (DataSet)parameters[1];
            // If one side is null, the other DataSet is returned as it is, without the combined
            // column layout.
            if (leftDataSet == null) return rightDataSet;
            if (rightDataSet == null) return leftDataSet;
            string expressionString = (string)parameters[2];
            // An empty expression is rejected before any rows are compared.
            if (string.IsNullOrEmpty(expressionString)) throw new Exception("Expression is empty in LeftJoin/RightJoin");
            List<string> columnNames = new List<string>(leftDataSet.getColumns());
            columnNames.AddRange(rightDataSet.getColumns());
            // Column names become dictionary keys for the expression, so they must be unique
            // across both sets.
            if (columnNames.Distinct().Count() < columnNames.Count()) throw new Exception("Datasets contains same columns in LeftJoin/RightJoin. Columns: " + string.Join(", ", columnNames.ToArray()));
            DataSet resultDataSet = new DataSet(columnNames.ToArray());

            // One flag per right row records whether any left row matched it.
            bool[] rightMatched = new bool[rightDataSet.rowsCount()];

            for (int i = 0; i < leftDataSet.rowsCount(); i++)
            {
                for (int j = 0; j < rightDataSet.rowsCount(); j++)
                {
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
                        // A right row matched by several left rows appears once per match.
                        rightMatched[j] = true;
                    }
                }
            }

            // For example, with right rows R0 and R1 where only R0 matched, R1 is appended as
            // nulls for every left column followed by R1's cells.
            for (int j = 0; j < rightDataSet.rowsCount(); j++)
            {
                if (rightMatched[j] == false)
                {
                    object[] newRow = new object[leftDataSet.columnsCount() + rightDataSet.columnsCount()];
                    for (int k = 0; k < leftDataSet.columnsCount(); k++)
                    {
                        newRow[k] = null;
                    }
                    for (int k = 0; k < rightDataSet.columnsCount(); k++)
                    {
                        newRow[k + leftDataSet.columnsCount()] = rightDataSet.getCell(k, j);
                    }
                    resultDataSet.addRow(newRow);
                }
            }
            return resultDataSet;
        }
    }
}
