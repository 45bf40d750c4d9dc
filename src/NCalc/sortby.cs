/*
 * Sorts a copy of a DataSet on a comma-separated list of columns, each optionally followed by "
 * asc" or " desc". DatasetComparer parses that list once when it is built, then compares rows
 * column by column and returns the first non-zero result. groupby also uses this comparer to bring
 * rows with equal keys together.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Collections.Generic;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class sortby : CustomFunctionBase
    {

        public sortby(FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "dataset", "string" })
        { }

        public override object evaluate()
        {
            DataSet dataSet = (DataSet)parameters[0];
            // A null DataSet gives null, and the caller's DataSet is never reordered because a
            // copy is sorted.
            if (dataSet == null) return null;
            string sortBy = (string)parameters[1];
            DatasetComparer comparer = new DatasetComparer(sortBy);
            DataSet dataSetCopy = dataSet.copy();
            dataSetCopy.sort(comparer);
            return dataSetCopy;
        }

    }




    /// <summary>
    /// Orders DataSetRow values by the parsed column list, using DataSetRow.compareObjects for each
    /// cell pair.
    /// </summary>
    public class DatasetComparer : IComparer<DataSetRow>
    {
        string[] sortbyAttributes;
        string[] sortbyDirection;

        public DatasetComparer(string sortBy)
        {
            string[] sortByArray = sortBy.Split(',');
            sortbyAttributes = new string[sortByArray.Length];
            sortbyDirection = new string[sortByArray.Length];
            for (int i = 0; i < sortByArray.Length; ++i)
            {
                string attribute = sortByArray[i].Trim();
                // The suffix is matched ignoring case. For example, "price DESC" gives the column
                // "price" with direction desc.
                if (attribute.ToLower().EndsWith(" desc") && attribute.Length > 5)
                {
                    sortbyDirection[i] = @"desc";
                    sortbyAttributes[i] = attribute.Substring(0, attribute.Length - 5).Trim();
                }
                else
                {
                    sortbyDirection[i] = @"asc";
                    // Without a " desc" suffix the direction is ascending, and a trailing " asc"
                    // is stripped from the column name if present.
                    if (attribute.ToLower().EndsWith(" asc"))
                    {
                        sortbyAttributes[i] = attribute.Substring(0, attribute.Length - 4).Trim();
                    }
                    else
                    {
                        sortbyAttributes[i] = attribute;
                    }
                }
            }
        }

        public int Compare(DataSetRow datasetRow1, DataSetRow datasetRow2)
        {
            for (int i = 0; i < sortbyAttributes.Length; ++i)
            {
                int val = DataSetRow.compareObjects(datasetRow1.getCell(sortbyAttributes[i]), datasetRow2.getCell(sortbyAttributes[i]));
                // A descending column negates the comparison, a tie moves on to the next column,
                // and rows equal on every column return 0.
                if (val != 0) return sortbyDirection[i] == @"asc" ? val : -val;
            }
            return 0;
        }

    }
}
