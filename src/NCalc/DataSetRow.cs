/*
 * Represents one table row as an object array plus its owning DataSet, which supplies the column
 * names and count. compareObjects defines how two cell values compare. CompareTo (ordering) and
 * Equals (cell-wise equality) are both built on it, while GetHashCode combines per-cell hashes for
 * the hash-based LINQ set operations in DataSet. copyRow is how rows move between tables: it
 * copies the array and adds the copy to the target through addRow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class DataSetRow : IComparable<DataSetRow>, IEquatable<DataSetRow>
    {
        /// <summary>
        /// The array is shared with whoever supplied it, and getData returns this same array.
        /// </summary>
        private object[] data;
        private DataSet dataset;

        public DataSetRow(object[] data, DataSet dataset)
        {
            this.data = data;
            this.dataset = dataset;
        }

        public object getCell(int columnIndex)
        {
            if (columnIndex < 0)
                throw new Exception("Tried to reference dataset column " + columnIndex + "(first column is number 0)");
            else if(data.Length <= columnIndex)
                throw new Exception("Dataset row has " + data.Length + " columns; tried to reference column " + columnIndex + " (first column is number 0)");
            return data[columnIndex];
        }

        /// <summary>
        /// Resolves the name through the owning table's columns; an unknown name throws instead of
        /// returning a cell.
        /// </summary>
        public object getCell(string columnName)
        {
            int columnNumber = dataset.getColumnNumber(columnName);
            if (columnNumber == -1)
                throw new Exception("Column name \"" + columnName + "\" was not found.");
            return getCell(columnNumber);
        }

        public object[] getData()
        {
            return data;
        }

        /// <summary>
        /// Reports the owning table's column count, which can differ from this row's array length
        /// because addRow does not check it.
        /// </summary>
        public int numberOfColumns()
        {
            return dataset.columnsCount();
        }

        public string getColumnName(int index)
        {
            return dataset.getColumnName(index);
        }

        public int getColumnNumber(string columnName)
        {
            return dataset.getColumnNumber(columnName);
        }

        /// <summary>
        /// Two rows are equal when their lengths match and every cell compares as 0 under
        /// compareObjects. Two nulls are equal. Cells of different runtime types in the same
        /// position make compareObjects throw rather than return false.
        /// </summary>
        public bool Equals(DataSetRow other)
        {
            if (other == null)
                return false;

            if(data.Length != other.data.Length)
                return false;

            for(int i = 0; i < data.Length; i++)
            {
                if (compareObjects(data[i], other.data[i]) != 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// XOR of the cell hashes, with null counted as 0. XOR ignores position, so [1,2] and [2,1]
        /// hash alike, and Equals then tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            
            for(int i = 0; i < data.Length; i++)
            {
                hashCode = hashCode ^ (data[i] == null ? 0 : data[i].GetHashCode());
            }
            return hashCode;
        }

        /// <summary>
        /// Makes a shallow copy: a new array holding the same cell references, so the new row does
        /// not share its array with this one.
        /// </summary>
        public void copyRow(DataSet targetDataSet)
        {
            object[] o = new object[data.Length];
            this.data.CopyTo(o, 0);

            targetDataSet.addRow(o);
        }

        /// <summary>
        /// Compares cell by cell up to the owning table's column count and returns the first
        /// non-zero result, so column 0 decides first and later columns break ties.
        /// </summary>
        public int CompareTo(DataSetRow other)
        {
            for (int i = 0; i < dataset.columnsCount(); i++)
            {
                int comparisonResult = compareObjects(data[i], other.data[i]);
                
                if (comparisonResult != 0)
                    return comparisonResult;
            }

            return 0;
        }

        public static int compareObjects(object sortValueA, object sortValueB)
        {
            // Nulls sort before any value and are equal to each other.
            if (sortValueA == null && sortValueB == null)
            {
                return 0;
            }
            else if (sortValueA == null)
            {
                return -1;
            }
            else if (sortValueB == null)
            {
                return 1;
            }

            // The types must match exactly, so an Int32 compared with an Int64 throws even though
            // both are integers.
            if (!Object.ReferenceEquals(sortValueA.GetType(), sortValueB.GetType()))
            {
                throw new Exception("Values evaluated to different types \"" + sortValueA.GetType() + "\" and \"" + sortValueB.GetType() + "\"");
            }

            if (sortValueA is string)
            {
                // Strings use culture-sensitive CompareTo; strings that the culture holds equal
                // are ordered ordinally, so only identical strings are equal, as GetHashCode needs.
                int stringComparison = ((string)sortValueA).CompareTo((string)sortValueB);
                return stringComparison != 0 ? stringComparison : String.CompareOrdinal((string)sortValueA, (string)sortValueB);
            }
            else if (sortValueA is Int16 || sortValueA is Int32 || sortValueA is Int64)
            {
                // Both values share the type checked above, so widening to Int64 compares any of
                // the three integer sizes without loss.
                return (Convert.ToInt64(sortValueA, CultureInfo.InvariantCulture).CompareTo(Convert.ToInt64(sortValueB, CultureInfo.InvariantCulture)));
            }
            else if (sortValueA is decimal)
            {
                return (Convert.ToDecimal(sortValueA, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(sortValueB, CultureInfo.InvariantCulture)));
            }
            else if (sortValueA is double)
            {
                return (Convert.ToDouble(sortValueA, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(sortValueB, CultureInfo.InvariantCulture)));
            }
            else if (sortValueA is DateTime)
            {
                // DateTime.CompareTo compares ticks only and ignores Kind.
                return (((DateTime)sortValueA).CompareTo((DateTime)sortValueB));
            }

            // Any other comparable type, such as bool, float or byte, compares by its own order; the
            // rest compare as equal.
            if (sortValueA is IComparable)
                return ((IComparable)sortValueA).CompareTo(sortValueB);
            return 0;
        }
    }
}
