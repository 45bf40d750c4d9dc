using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc 
{
	/// <summary>
	/// Custom user-defined function implementation.
	/// 
	/// Usage: Split(*Dataset, *ColumnName, *Expression) Splits dataset rows by expression to new column named ColumnName.
	/// 
	/// Where *Dataset is dataset with unique column name.
	/// *ColumnName is a column, where new items are inserted
	/// *SplitExpression is expression evaluated for each row. If result is array each items are inserted to separate rows on Column.
	/// </summary>
	public class split : CustomFunctionBase
	{
		public split( global::NCalc.FunctionArgs args, IContextManager context )
			: base( args, context, 3, new string[] { "dataset", "string", "string" } )
		{
		} // Constructor
    public override object evaluate()
    {
      DataSet dsInput = (DataSet)parameters[0];
      if (dsInput == null)
        return null;
      string columnName = (string)parameters[1];
      if (string.IsNullOrEmpty(columnName))
        throw new Exception("Column name is not allowed to be empty in Split");
      string splitExpression = (string) parameters[2];
      if(string.IsNullOrEmpty(splitExpression))
        throw new Exception("Split expression is not allowed to be empty in Split");

      // The new column is appended after every input column and takes the items produced by the
      // split.
      DataSet dsResult = new DataSet(new List<string>(dsInput.getColumns()) {columnName}.ToArray());
      for (var i = 0; i < dsInput.rowsCount(); i++)
      {
        // Cells are exposed to the expression by column name, so column names must be unique or
        // dict.Add throws.
        var row = dsInput.getRow(i).getData();
        var dict = new Dictionary<string, object>();
        for (var j = 0; j < row.Length; j++)
        {
          dict.Add(dsInput.getColumnName(j), row[j]);
        }
        var variable = context.getExpressionEngine().evaluateExpressionAsObject(splitExpression, dict);
        // A null result drops the source row entirely, while an empty array also yields no rows.
        if (variable == null)
          continue;
        if(!variable.GetType().IsArray)
          throw new Exception("Split expression \"" +splitExpression + "\" was not evaluated to array");
        // Each array item produces a copy of the source row, so an n-item result multiplies that
        // row n times.
        var items = (object[]) variable;
        for (int j = 0; j < items.Length; j++)
        {
          object[] newRow = new object[dsInput.columnsCount()+1];
          for (int x = 0; x < row.Length; x++)
          {
            newRow[x] = row[x];
          }
          newRow[dsInput.columnsCount()] = items[j];
          dsResult.addRow(newRow);
        }
      }
      return dsResult;
    }
	} // class split
} // SELVANO.SELVANOSuite.NCalc
