/*
 * Implements an expression function that filters a DataSet by a condition string, evaluated once
 * per row through the context's expression engine. Each row is exposed to the condition as a map
 * from column names to cell values, plus argument1, argument2 and so on for any arguments after
 * the condition. Rows whose condition is true are copied, in their original order, into a new
 * table with the same columns.
 */
using System.Collections.Generic;
using System.Data;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Returns all rows that fulfill given NCalc condition
/// 
/// Parameters:
///   - Dataset to use
///   - Condition string
///   - extra arguments (by argument1, argument2, ...) identifiers in where clause
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    public class where : CustomFunctionBase
    {
        public where(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 2, new string[] { "dataset", "string" })
        {
 
        }

        public override object evaluate()
        {
            DataSet data = (DataSet)parameters[0];

            if (data == null)
                return null;

            string whereString = (string)parameters[1];

            DataSet filteredData = new DataSet(data.getColumns());

            for(int i = 0; i < data.rowsCount(); i++)
            {
                DataSetRow row = data.getRow(i);

                // The map is built fresh for each row, and Add throws if two columns share a name.
                Dictionary<string, object> rowDictionary = new Dictionary<string, object>();
                for(int colId = 0; colId < data.columnsCount(); colId++)
                {
                    rowDictionary.Add(data.getColumnName(colId), row.getCell(colId));
                }

                for(int argId = 2; argId < parameters.Length; argId++)
                {
                    // The indexer lets an argument overwrite a column of the same name;
                    // parameters[2] becomes argument1 and parameters[3] becomes argument2.
                    rowDictionary["argument" + (argId - 1)] = parameters[argId];
                }

                if(context.getExpressionEngine().evaluateExpressionAsBoolean(whereString, rowDictionary))
                {
                    data.getRow(i).copyRow(filteredData);
                }
            }

            return filteredData;
        }
    }
}
