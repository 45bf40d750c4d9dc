/*
 * Builds a pivot dataset from a source dataset. For each source row, the row, column and value
 * expressions are evaluated with that row's columns as named arguments, and each value is
 * collected in data under its column and row key. The output has the row column name first, then
 * the sorted column keys, and one row per sorted row key. Each cell is the grouping expression
 * evaluated with "value" bound to that cell's collected values, or null when there are none. The
 * data and rows fields are filled during evaluate and never cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Custom Matrix function that creates a pivot table that groups by grouping function
    /// </summary>
    public class matrix : CustomFunctionBase
    {

        #region Private fields

        /// <summary>
        /// Dictionary of data by row and column names
        /// </summary>
        private Dictionary<string, Dictionary<string, List<Object>>> data = new Dictionary<string, Dictionary<string, List<Object>>>();
        /// <summary>
        /// Ordered list of row names
        /// </summary>
        private List<string> rows = new List<string>();

        #endregion


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public matrix(FunctionArgs args, IContextManager context)
            : base(args, context, 5, "dataset", "string", "string", "string", "string", "string")
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Evaluates the expression of this function
        /// </summary>
        /// <returns>the return data</returns>
        public override object evaluate()
        {
            DataSet dataset = (DataSet)parameters[0];
            if (dataset == null) return null; //Null dataset in case of no datasets in ExpressionEngine function's datasets parameter
            string rowExpression = (string)parameters[1];
            string columnExpression = (string)parameters[2];
            string valueExpression = (string)parameters[3];
            string groupExpression = (string)parameters[4];
            string rowColumnName = (string)parameters[5];
            // All five expressions and names are required; any empty one stops the function before
            // any row is read.
            if (String.IsNullOrEmpty(rowExpression)) throw new Exception("Row expression is not allowed to be empty in Matrix");
            if (String.IsNullOrEmpty(columnExpression)) throw new Exception("Column expression is not allowed to be empty in Matrix");
            if (String.IsNullOrEmpty(valueExpression)) throw new Exception("Value expression is not allowed to be empty in Matrix");
            if (String.IsNullOrEmpty(groupExpression)) throw new Exception("Grouping expression is not allowed to be empty in Matrix");
            if (String.IsNullOrEmpty(rowColumnName)) throw new Exception("Row column name is not allowed to be empty in Matrix");

            //Add values to data objects
            for (int i = 0; i < dataset.rowsCount(); i++)
            {
                // Column names of the source dataset become argument names, so expressions refer
                // to columns by name; repeated column names would make Add throw.
                object[] rowData = dataset.getRow(i).getData();
                Dictionary<string, object> arguments = new Dictionary<string, object>();
                for (int j = 0; j < rowData.Length; j++)
                {
                    arguments.Add(dataset.getColumnName(j), rowData[j]);
                }
                object rowResult = context.getExpressionEngine().evaluateExpressionAsObject(rowExpression, arguments);
                // A null row key is grouped under "" instead of failing, but any result other than
                // a string is rejected because keys must be strings.
                if (rowResult == null) rowResult = "";
                if (!(rowResult is string)) throw new Exception("Row expression \"" + rowExpression + "\" was not evaluated to string");
                object columnResult = context.getExpressionEngine().evaluateExpressionAsObject(columnExpression, arguments);
                // Column keys follow the same rule: null becomes "" and any other result must be a
                // string.
                if (columnResult == null) columnResult = "";
                if (!(columnResult is string)) throw new Exception("Column expression \"" + columnExpression + "\" was not evaluated to string");
                // The value may be of any type, or null, and is stored unchanged for the grouping
                // expression.
                object valueResult = context.getExpressionEngine().evaluateExpressionAsObject(valueExpression, arguments);
                addValue((string)rowResult, (string)columnResult, valueResult);
            }
            //Add first column
            if (data.ContainsKey(rowColumnName)) throw new Exception("Matrics already contains a column with name \"" + rowColumnName + "\". Use different row column name.");
            // Each distinct column key found in the data becomes one output column.
            List<string> columns = new List<string>();
            foreach (string columnName in data.Keys)
            {
                columns.Add(columnName);
            }
            //Row column added first
            columns.Sort();
            // Inserted after sorting so the row column stays first; for example, keys "B" and "A"
            // with row column "Name" give the columns Name, A, B.
            columns.Insert(0, rowColumnName);
            //Sort rows
            rows.Sort();
            //Create dataset
            DataSet returnDataSet = new DataSet(columns.ToArray());
            //Create rows for dataset
            for (int i = 0; i < rows.Count; i++)
            {
                // Column 0 holds the row key, and columns 1 onwards hold the grouped cells.
                object[] rowData = new object[columns.Count];
                rowData[0] = rows[i];
                for (int j = 1; j < columns.Count; j++)
                {
                    Dictionary<string, object> arguments = new Dictionary<string, object>();
                    object[] valueItems = null;
                    // A row and column pair that never received a value passes null as "value", so
                    // the grouping expression must handle null.
                    if (data.ContainsKey(columns[j]) && data[columns[j]].ContainsKey(rows[i]))
                    {
                        List<object> items = data[columns[j]][rows[i]];
                        if (items != null)
                        {
                            valueItems = items.ToArray();
                        }
                    }
                    // For example, values 3 and 5 collected for row r1 and column A give value =
                    // [3, 5], and a grouping expression that sums them yields 8.
                    arguments.Add("value", valueItems);
                    rowData[j] = context.getExpressionEngine().evaluateExpressionAsObject(groupExpression, arguments);
                }
                returnDataSet.addRow(rowData);
            }
            return returnDataSet;
        }
        #endregion
        #region Private functions

        /// <summary>
        /// Adds new value to given row and column
        /// </summary>
        /// <param name="row">the name of the row</param>
        /// <param name="column">the name of the column</param>
        /// <param name="value">the value</param>
        private void addValue(string row, string column, object value)
        {
            // Creates the nested column and row entries on first use, so each pair keeps all its
            // values in arrival order.
            if (!data.ContainsKey(column)) data.Add(column, new Dictionary<string, List<object>>());
            if (!data[column].ContainsKey(row)) data[column].Add(row, new List<object>());
            data[column][row].Add(value);
            // Rows are recorded once each in order of first appearance, and evaluate sorts them
            // afterwards.
            if (!rows.Contains(row)) rows.Add(row);
        }
        #endregion
    }
}
