/*
 * Groups the rows of a DataSet by comma-separated key columns and computes one aggregate value per
 * group by evaluating formulas. The input is copied and sorted on the keys so that rows with equal
 * keys end up next to each other. A single scan then closes a window each time the key changes.
 * For each window, every column's values are collected into an array and bound to the column name.
 * Each formula is evaluated against those arrays. GroupByRowEqualityComparer decides where a
 * window ends, and DatasetComparer from sortby.cs supplies the sort order.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Collections.Generic;
using System.Linq;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class groupby : CustomFunctionBase
    {
        public groupby(FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "DataSet", "String" })
        { }

        /// <summary>
        /// The parameters are read as the dataset, the key column list, the aggregate column name
        /// list, and then one formula string per aggregate column. If the number of formulas
        /// differs from the number of aggregate names, an exception is thrown.
        /// </summary>
        public override object evaluate()
        {
            DataSet dataset = (DataSet)parameters[0];
            string groupBy = (string)parameters[1];
            if (groupBy == null) groupBy = "";
            string[] groupByArray = groupBy.Split(',');
            string aggregateColumns = (string)parameters[2];
            if (aggregateColumns == null) aggregateColumns = "";
            string[] aggregateColumnsArray = aggregateColumns.Split(',');
            if (aggregateColumnsArray.Length != parameters.Length - 3) throw new Exception("Number of aggregate columns don't match number of provided formulas in GroupBy");
            string[] calculationFormulas = new string[aggregateColumnsArray.Length];
            for (int i = 3; i < parameters.Length; i++)
            {
                calculationFormulas[i - 3] = (string)parameters[i];
            }

            // Sorting a copy leaves the caller's DataSet in its original order.
            DataSet dataSetCopy = dataset.copy();
            if (groupByArray.Length > 0) dataSetCopy.sort(new DatasetComparer(groupBy));

            GroupByRowEqualityComparer datasetComparer = new GroupByRowEqualityComparer(groupBy);

            DataSet resultDataSet = new DataSet(groupByArray.Concat(aggregateColumnsArray).ToArray());

            // startWindow holds the index of the first row of the group currently being scanned.
            int startWindow = 0;
            for (int i = 0; i < dataSetCopy.rowsCount(); i++)
            {
                // A window ends at row i when the next row has different keys or when i is the
                // last row. For example, with keys A,A,B: at i=1 the next row differs, so rows
                // 0..1 form one group; at i=2 the last-row test closes row 2 as its own group.
                if (i < dataSetCopy.rowsCount() - 1 && !datasetComparer.Equals(dataSetCopy.getRow(i), dataSetCopy.getRow(i + 1)) || i == dataSetCopy.rowsCount() - 1)
                {
                    List<object>[] window = new List<object>[dataSetCopy.columnsCount()];
                    for (int j = 0; j < dataSetCopy.columnsCount(); j++)
                    {
                        window[j] = new List<object>();
                    }
                    for (int j = startWindow; j <= i; j++)
                    {
                        for (int k = 0; k < dataSetCopy.columnsCount(); k++)
                        {
                            window[k].Add(dataSetCopy.getCell(k, j));
                        }
                    }
                    
                    // Each column name maps to an object[] of that group's values, so formulas see
                    // whole columns rather than single cells.
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    for (int j = 0; j < dataSetCopy.columnsCount(); j++)
                    {
                        dictionary.Add(dataSetCopy.getColumnName(j), window[j].ToArray());
                    }

                    object[] newRow = new object[groupByArray.Length + aggregateColumnsArray.Length];
                    for (int j = 0; j < groupByArray.Length; j++)
                    {
                        // Key values are taken from the window's last row, which shares its keys
                        // with every other row in the window.
                        newRow[j] = dataSetCopy.getCell(groupByArray[j], i);
                    }
                    for (int j = groupByArray.Length; j < aggregateColumnsArray.Length + groupByArray.Length; j++)
                    {
                        newRow[j] = context.getExpressionEngine().evaluateExpressionAsObject(calculationFormulas[j - groupByArray.Length], dictionary);
                    }
                    resultDataSet.addRow(newRow);
                    // The next group begins right after the window just closed.
                    startWindow = i + 1;
                }
            }
            return resultDataSet;
        }
    }

    /// <summary>
    /// Two rows count as equal when every listed key column compares to zero through
    /// DataSetRow.compareObjects.
    /// </summary>
    public class GroupByRowEqualityComparer : IEqualityComparer<DataSetRow>
    {
        string[] comparisonAttributesArray;

        public GroupByRowEqualityComparer(string comparisonAttributes)
        {
            comparisonAttributesArray = comparisonAttributes.Split(',');
        }

        public bool Equals(DataSetRow x, DataSetRow y)
        {
            for (int i = 0; i < comparisonAttributesArray.Length; i++)
            {
                if (DataSetRow.compareObjects(x.getCell(comparisonAttributesArray[i]), y.getCell(comparisonAttributesArray[i])) != 0)
                    return false;
            }

            return true;
        }

        public int GetHashCode(DataSetRow datasetRow)
        {
            return datasetRow.GetHashCode();
        }
    }

}
