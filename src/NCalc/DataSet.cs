/*
 * Holds a table of named columns and rows, and supplies the row-set operations that the expression
 * functions build on: copying, distinct, intersection and column reordering. Each DataSetRow keeps
 * a reference back to the DataSet that created it, so name lookups on a row go through its owner's
 * column array. Operations that produce a new table create a fresh DataSet and push shallow copies
 * of row arrays into it with copyRow, which calls addRow. Row equality comes from DataSetRow, so
 * intersect, distinct and contains all depend on its Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class DataSet
    {
        protected string[] columns;
        protected List<DataSetRow> data;

        public DataSet(string[] columns)
        {
            this.columns = columns;
            data = new List<DataSetRow>();
        }

        /// <summary>
        /// The list is kept as given, not copied, and rows already in it keep whatever owning
        /// DataSet they were built with.
        /// </summary>
        public DataSet(string[] columns, List<DataSetRow> data)
        {
            this.columns = columns;
            this.data = data;
        }

        public string[] getColumns()
        {
            return columns;
        }

        /// <summary>
        /// Indexes are zero-based, and an out-of-range value throws with a descriptive message
        /// instead of an IndexOutOfRangeException.
        /// </summary>
        public string getColumnName(int columnIndex)
        {
            if (columnIndex < 0)
                throw new Exception("Tried to reference dataset column index " + columnIndex + "(first column is number 0)");
            else if(columns.Length <= columnIndex)
                throw new Exception("Dataset has " + columns.Length + " columns; tried to reference column " + columnIndex + " (first column is number 0)");
            return columns[columnIndex];
        }

        public int rowsCount()
        {
            return data.Count;
        }

        public int columnsCount()
        {
            return columns.Length;
        }

        public DataSetRow getRow(int rowNumber)
        {
            if (rowNumber < 0)
                throw new Exception("Tried to reference dataset row index " + rowNumber + "(first row is number 0)");
            else if(data.Count <= rowNumber)
                throw new Exception("Dataset has " + data.Count + " rows; tried to reference row " + rowNumber + " (first row is number 0)");
            return data[rowNumber];
        }

        /// <summary>
        /// The array is wrapped, not copied, and its length is not checked against the column
        /// count, so later changes to the caller's array show through the row.
        /// </summary>
        public void addRow(object[] data)
        {
            DataSetRow row = new DataSetRow(data, this);
            this.data.Add(row);
        }

        public object getCell(int columnNumber, int rowNumber)
        {
            return getRow(rowNumber).getCell(columnNumber);
        }

        public object getCell(string columnName, int rowNumber)
        {
            return getRow(rowNumber).getCell(columnName);
        }

        /// <summary>
        /// A linear, case-sensitive search returns the first exact match, or -1 when the name is
        /// absent, so callers must check for -1.
        /// </summary>
        public int getColumnNumber(string columnName)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i] == columnName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Compares column sets without regard to order: the counts must be equal and every name of
        /// this table must appear in the other. For example, [a,b] and [b,a] match.
        /// </summary>
        public bool containsSameColumns(DataSet other)
        {
            if (columnsCount() != other.columnsCount())
                return false;

            List<string> otherColumns = new List<string>(other.columns);

            foreach (string columnName in columns)
            {
                if (!otherColumns.Contains(columnName))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new table in the other table's column order, filling each cell by looking up
        /// that column by name in this one. With this table's columns [a,b], the other's columns
        /// [b,a] and a row [1,2], the result row is [2,1]. A column of the other table that this
        /// one lacks gives index -1, and getCell then throws.
        /// </summary>
        public DataSet reorderRows(DataSet other)
        {
            string[] otherColumns = other.getColumns();
            DataSet resultDataset = new DataSet(otherColumns);
            for(int i = 0; i < rowsCount(); i++)
            {
                object[] rowObjects = new object[otherColumns.Length];

                for(int j = 0; j < otherColumns.Length; j++)
                {
                    int columnNumber = getColumnNumber(otherColumns[j]);
                    rowObjects[j] = getCell(columnNumber, i);
                }

                resultDataset.addRow(rowObjects);
            }

            return resultDataset;
        }

        public DataSet intersect(DataSet other)
        {
            if (!containsSameColumns(other))
                throw new Exception("Datasets don't contain same columns; intersect is not possible");

            // Without this reordering, rows with the same values in a different column order would
            // not compare as equal.
            DataSet reordered = other.reorderRows(this);

            DataSet intersected = new DataSet(this.columns);

            // Enumerable.Intersect uses DataSetRow's GetHashCode and Equals and yields each
            // matching row once, so duplicates within this table collapse too.
            foreach (DataSetRow row in data.Intersect(reordered.data))
                row.copyRow(intersected);

            return intersected;
        }

        /// <summary>
        /// Duplicates are detected through DataSetRow's Equals and GetHashCode.
        /// </summary>
        public DataSet distinct()
        {
            DataSet distinctDataSet = new DataSet(this.columns);

            foreach (DataSetRow row in data.Distinct())
                row.copyRow(distinctDataSet);

            return distinctDataSet;
        }

        /// <summary>
        /// Copies each row array into a new table; the cell objects themselves are shared, not
        /// cloned.
        /// </summary>
        public DataSet copy()
        {
            DataSet copyDataSet = new DataSet(this.getColumns());

            foreach (DataSetRow row in data)
                row.copyRow(copyDataSet);

            return copyDataSet;
        }

        /// <summary>
        /// List.Contains uses DataSetRow.Equals, so a row from another table with equal cells
        /// counts as contained.
        /// </summary>
        public bool contains(DataSetRow other)
        {
            return data.Contains(other);
        }

        /// <summary>
        /// Sorts this table's own row list in place; no new table is made.
        /// </summary>
        public void sort(DatasetComparer comparer)
        {
            data.Sort(comparer);
        }

        /// <summary>
        /// Dictionary.Add throws if two columns share a name.
        /// </summary>
        public Dictionary<string, object> getRowAsDictionary(int rowNumber)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            for(int i = 0; i < columns.Length; i++)
            {
                dict.Add(columns[i], getCell(i, rowNumber));
            }
            return dict;
        }
    }
}
