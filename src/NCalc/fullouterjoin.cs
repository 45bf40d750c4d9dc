/*
 * Performs a full outer join of two DataSets on a boolean expression. Every pair of rows is tested
 * by evaluating the expression with all columns of both rows bound by name. Each passing pair
 * yields one combined row, and two flag arrays record which rows took part in any match. Rows of
 * either side that never matched are then appended with nulls in the other side's columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
	/// <summary>
	/// 
	/// Custom user-defined function implementation.
	/// 
	/// Usage: FullOuterJoin(*Dataset1, *Dataset2, *PredicateExpression) Joins datasets by given predicate. Predicate is expression and when result is true, rows are joined.
	/// 
	/// Where *Dataset1 and *Dataset2 given datasets with unique column names.
	/// *PredicateExpression is expression evaluated for each. It should return bool value.
	/// 
	/// </summary>
	public class fullouterjoin : CustomFunctionBase
	{
		public fullouterjoin( global::NCalc.FunctionArgs args, IContextManager context )
			: base( args, context, 3, new string[] { "DataSet", "DataSet", "string" }  )
		{
		} // Constructor
    public override object evaluate()
    {
      DataSet ds1 = (DataSet)parameters[0];
      DataSet ds2 = (DataSet)parameters[1];
      // A null side makes the result the other dataset itself, without the null side's columns
      // added; these returns come before the expression is checked.
      if (ds1 == null)
        return ds2;
      if (ds2 == null)
        return ds1;
      string expression = (string)parameters[2];
      if(string.IsNullOrEmpty(expression))
        throw new Exception("Expression is empty in FullOuterJoin");

      List<string> columns = new List<string>(ds1.getColumns());
      columns.AddRange(ds2.getColumns());
      // Column names must be distinct across both datasets, because the per-pair dictionary is
      // keyed by column name and Dictionary.Add throws on a repeated key; this also keeps the
      // output columns unambiguous.
      if(columns.Distinct().Count() < columns.Count())
        throw new Exception("Datasets contains same columns in LeftJoin/RightJoin. Columns: "+ string.Join(", ", columns.ToArray()));
      DataSet joined = new DataSet(columns.ToArray());
      bool [] usedds1 = new bool[ds1.rowsCount()];
      bool [] usedds2 = new bool[ds2.rowsCount()];
      // Every row of ds1 is tested against every row of ds2, so the expression runs rows1 × rows2
      // times, and a row that matches several partners appears once per match.
      for (int rowds1 = 0; rowds1 < ds1.rowsCount(); rowds1++)
      {
        for (int rowds2 = 0; rowds2 < ds2.rowsCount(); rowds2++)
        {
          var parameterToExpression = new Dictionary<string, object>();
          for (int cols1 = 0; cols1 < ds1.columnsCount(); cols1++)
          {
            parameterToExpression.Add(ds1.getColumnName(cols1), ds1.getCell(cols1, rowds1));
          }
          for (int cols2 = 0; cols2 < ds2.columnsCount(); cols2++)
          {
            parameterToExpression.Add(ds2.getColumnName(cols2), ds2.getCell(cols2, rowds2));
          }
          if (context.getExpressionEngine().evaluateExpressionAsBoolean(expression, parameterToExpression))
          {
            object[] row = new object[ds1.columnsCount() + ds2.columnsCount()];
            for (int cols1 = 0; cols1 < ds1.columnsCount(); cols1++)
            {
              row[cols1] = ds1.getCell(cols1, rowds1);
            }
            for (int cols2 = 0; cols2 < ds2.columnsCount(); cols2++)
            {
              row[cols2 + ds1.columnsCount()] = ds2.getCell(cols2, rowds2);
            }
            joined.addRow(row);
            usedds1[rowds1] = true;
            usedds2[rowds2] = true;
          }
        }
      }            
      // Output order is matched pairs in ds1-then-ds2 row order, then unmatched ds1 rows, then
      // unmatched ds2 rows. Example: with 2 rows in ds1, 3 in ds2 and only the pair (0,1)
      // matching, the result has 1 + 1 + 2 = 4 rows.
      for(int rowds1= 0; rowds1<ds1.rowsCount();rowds1++)
      {
        if (!usedds1[rowds1])
        {
          object[] row = new object[ds1.columnsCount() + ds2.columnsCount()];
          for (int cols1 = 0; cols1 < ds1.columnsCount(); cols1++)
          {
            row[cols1] = ds1.getCell(cols1, rowds1);
          }
          for (int cols2 = 0; cols2 < ds2.columnsCount(); cols2++)
          {
            row[cols2 + ds1.columnsCount()] = null;
          }
          joined.addRow(row);
        }
      }
      for (int rowds2 = 0; rowds2 < ds2.rowsCount(); rowds2++)
      {
        if (!usedds2[rowds2])
        {
          object[] row = new object[ds1.columnsCount() + ds2.columnsCount()];
          for (int cols1 = 0; cols1 < ds1.columnsCount(); cols1++)
          {
            row[cols1] =null;
          }
          for (int cols2 = 0; cols2 < ds2.columnsCount(); cols2++)
          {
            row[cols2 + ds1.columnsCount()] = ds2.getCell(cols2, rowds2);
          }
          joined.addRow(row);
        }
      }
      return joined;
    }
	} // class fullouterjoin
} // SELVANO.SELVANOSuite.NCalc
