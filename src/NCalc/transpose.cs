/*
 * Implements an expression function that swaps the rows and columns of a DataSet. Each source
 * column becomes a row whose first cell is the column name and whose remaining cells are that
 * column's values in row order. The result's columns are headers followed by column_1 to column_n,
 * where n is the source row count. A null argument returns null.
 */
using System.Data;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Transposes the given 1D or 2D SELVANOData object to 2D SELVANOData object
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    public class transpose : CustomFunctionBase
    {
        public transpose(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 1, new string[] { "DataSet" })
        {
 
        }

        public override object evaluate()
        {
            DataSet data = (DataSet)parameters[0];

            if (data == null)
                return null;

            // There is one slot for the name column plus one per source row, so 3 rows give
            // headers, column_1, column_2 and column_3.
            string[] headers = new string[data.rowsCount() + 1];
            headers[0] = "headers";
            for (int i = 1; i < headers.Length; ++i)
            {
                headers[i] = "column_" + i;
            }

            DataSet transposedData = new DataSet(headers);
           
            for(int i = 0; i < data.columnsCount(); ++i)
            {
                // A source table with 2 columns and 3 rows gives 2 rows of 4 cells each.
                object[] transposedRow = new object[data.rowsCount() + 1];
                transposedRow[0] = data.getColumnName(i);

                for(int j = 0; j < data.rowsCount(); j++)
                {
                    transposedRow[j + 1] = data.getCell(i, j);
                }

                transposedData.addRow(transposedRow);
            }

            return transposedData;
        }
    }
}
