/*
 * Exercise the expression engine's data set functions (building and reading, adding, removing and
 * splitting columns, filtering, sorting, grouping, set operations, joins and hierarchies) by
 * evaluating formulas and comparing each resulting table, flattened to text by Show, with an
 * expected string. Table builds input sets, Calc binds them as named formula parameters, and Error
 * evaluates a formula that must throw and returns its innermost message. The shared sales table is
 * passed to many formulas in a row, and the expected results show each function returning a new
 * table and leaving its input as it was. DataSetRow.compareObjects is also called directly to pin
 * down how nulls and mixed types order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.NCalc;
using Xunit;
using static AcceleratorTools.Tests.ExpressionEngineTests;

namespace AcceleratorTools.Tests
{
    public class DataSetTests
    {
        /// <summary>
        /// One engine, from a context with no settings, serves every test in the class.
        /// </summary>
        private static readonly ExpressionEngine engine = NewContext().getExpressionEngine();

        internal static DataSet Table(string columns, params object[][] rows)
        {
            // Column names are split on commas without trimming, so a space after a comma would
            // become part of the next name.
            var dataSet = new DataSet(columns.Split(','));
            foreach (object[] row in rows) dataSet.addRow(row);
            return dataSet;
        }

        /// <summary>
        /// The column names, then one line a row, cells joined with commas.
        /// </summary>
        internal static string Show(object dataSet)
        {
            var table = (DataSet)dataSet;
            var lines = new List<string> { string.Join(",", table.getColumns()) };
            for (int i = 0; i < table.rowsCount(); i++)
                lines.Add(string.Join(",", table.getRow(i).getData().Select(cell => cell == null ? "null" : Convert.ToString(cell, System.Globalization.CultureInfo.InvariantCulture))));
            return string.Join("|", lines);
        }

        private static object Calc(string formula, params object[] namesAndValues)
        {
            var parameters = new Dictionary<string, object>();
            // Arguments alternate name and value, so their count must be even; an odd count would
            // read past the end of the array.
            for (int i = 0; i < namesAndValues.Length; i += 2) parameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return engine.evaluateExpressionAsObject(formula, parameters);
        }

        private static string Error(string formula, params object[] namesAndValues)
        {
            // GetBaseException follows InnerException to the innermost exception, so the message
            // compared is that of the original error even if evaluation wraps it.
            return Assert.ThrowsAny<Exception>(() => Calc(formula, namesAndValues)).GetBaseException().Message;
        }

        /// <summary>
        /// Region north occurs twice, which gives grouping, Distinct and the hierarchy-free set
        /// operations rows to merge.
        /// </summary>
        private static readonly DataSet sales = Table("region,product,amount",
            new object[] { "north", "pen", 5 }, new object[] { "south", "ink", 2 }, new object[] { "north", "ink", 3 });

        [Fact]
        public void BuildAndReadDataSets()
        {
            // Each AddDataSetRow returns the set it was given, so the calls nest: the inner one
            // adds a,1 and the outer one b,2.
            object built = Calc("AddDataSetRow(AddDataSetRow(CreateDataSet(ToArray('name,size', ',')), 'a', 1), 'b', 2)");
            Assert.Equal("name,size|a,1|b,2", Show(built));
            Assert.Equal("item|x|y", Show(Calc("ArrayToDataSet(ToArray('x,y', ','), 'item')")));
            // Rows count from 1: row 2 is b, whose size is 2, and asking for row 3 of this two-row
            // set fails.
            Assert.Equal(2, Calc("DataSetCell(ds, 'size', 2)", "ds", built));
            Assert.Equal(new object[] { "b", 2 }, Calc("DataSetRowToArray(ds, 2)", "ds", built));
            // ConvertToInt makes the row number a computed value rather than a literal, and the
            // result must be the same.
            Assert.Equal(new object[] { "b", 2 }, Calc("DataSetRowToArray(ds, ConvertToInt('2'))", "ds", built));
            Assert.Equal(2, Calc("DataSetCell(ds, 'size', ConvertToInt('2'))", "ds", built));
            // Leaving out the row number is an error of its own; it does not fall back to the
            // first row.
            Assert.Equal("Row number is not valid in DataSetCell", Error("DataSetCell(ds, 'size')", "ds", built));
            Assert.Equal(new object[] { "a", "b" }, Calc("DataSetColumnToArray(ds, 'name')", "ds", built));
            Assert.Equal(2, Calc("DataSetSize(ds)", "ds", built));
            // A null set reports size -1 instead of throwing.
            Assert.Equal(-1, Calc("DataSetSize(NullValue())"));
            // With no column names CreateDataSet returns null rather than an empty set.
            Assert.Null(Calc("CreateDataSet(ToArray('', ',', true))"));
            Assert.Equal("Row index \"3\" doesn't exist. (number of rows 2)", Error("DataSetCell(ds, 'size', 3)", "ds", built));
            Assert.Equal("Column \"x\" not found.", Error("DataSetCell(ds, 'x', 1)", "ds", built));
        }

        [Fact]
        public void AddRemoveSplitAndTransposeColumns()
        {
            Assert.Equal("region,product,amount,double|north,pen,5,10|south,ink,2,4|north,ink,3,6",
                Show(Calc("AddColumn(ds, 'double', 'amount * argument1', false, 2)", "ds", sales)));
            Assert.Equal("region,product,amount,running|north,pen,5,5|south,ink,2,7|north,ink,3,10",
                Show(Calc("AddColumn(ds, 'running', 'IsNull(running_previous) ? amount_current : running_previous + amount_current', true)", "ds", sales)));
            Assert.Equal("region,product,amount,next|north,pen,5,2|south,ink,2,3|north,ink,3,null",
                Show(Calc("AddColumn(ds, 'next', 'amount_next', true)", "ds", sales)));
            Assert.Equal("Dataset already contains column \"amount\"", Error("AddColumn(ds, 'amount', '1')", "ds", sales));
            Assert.Equal("region,amount|north,5|south,2|north,3", Show(Calc("RemoveColumn(ds, 'product')", "ds", sales)));
            Assert.Equal("region,product,amount,letter|north,pen,5,p|north,pen,5,e|north,pen,5,n",
                Show(Calc("Split(Where(ds, 'product == \\'pen\\''), 'letter', 'ToArray(\\'p,e,n\\', \\',\\')')", "ds", sales)));
            Assert.Equal("Split expression is not allowed to be empty in Split", Error("Split(ds, 'letter', '')", "ds", sales));
            Assert.Equal("Split expression is not allowed to be empty in Split", Error("Split(ds, 'letter', NullValue())", "ds", sales));
            // Transpose turns each former column into a row labelled under headers and names the
            // former rows column_1 to column_3.
            Assert.Equal("headers,column_1,column_2,column_3|region,north,south,north|product,pen,ink,ink|amount,5,2,3",
                Show(Calc("Transpose(ds)", "ds", sales)));
        }

        [Fact]
        public void FilterSortAndGroup()
        {
            // With argument1 = 2, the amounts 5 and 3 pass and 2 does not.
            Assert.Equal("region,product,amount|north,pen,5|north,ink,3", Show(Calc("Where(ds, 'amount > argument1', 2)", "ds", sales)));
            // Region sorts descending, so south comes first, and amount ascending within north: 3
            // before 5.
            Assert.Equal("region,product,amount|south,ink,2|north,ink,3|north,pen,5", Show(Calc("SortBy(ds, 'region desc, amount asc')", "ds", sales)));
            Assert.Equal("region,total,items|north,8,2|south,2,1",
                Show(Calc("GroupBy(ds, 'region', 'total,items', 'Sum(amount)', 'Count(amount)')", "ds", sales)));
            Assert.Equal("Number of aggregate columns don't match number of provided formulas in GroupBy",
                Error("GroupBy(ds, 'region', 'total,items', 'Sum(amount)')", "ds", sales));
            // Removing both other columns leaves north, south, north, which Distinct reduces to
            // two rows.
            Assert.Equal("region|north|south", Show(Calc("Distinct(RemoveColumn(RemoveColumn(ds, 'product'), 'amount'))", "ds", sales)));
            Assert.Equal("region,ink,pen|north,3,5|south,2,0",
                Show(Calc("Matrix(ds, 'region', 'product', 'amount', 'Sum(value)', 'region')", "ds", sales)));
            Assert.StartsWith("Matrics already contains a column with name \"pen\"",
                Error("Matrix(ds, 'region', 'product', 'amount', 'Sum(value)', 'pen')", "ds", sales));
        }

        [Fact]
        public void SetOperationsMatchColumnsByName()
        {
            DataSet reordered = Table("amount,region,product", new object[] { 3, "north", "ink" }, new object[] { 9, "east", "pen" });
            // reordered lists its columns in another order; Union matches them by name, keeps the
            // first set's column order and keeps duplicates, so north,ink,3 appears twice.
            Assert.Equal("region,product,amount|north,pen,5|south,ink,2|north,ink,3|north,ink,3|east,pen,9",
                Show(Calc("Union(a, b)", "a", sales, "b", reordered)));
            Assert.Equal("region,product,amount|north,ink,3", Show(Calc("Intersect(a, b)", "a", sales, "b", reordered)));
            // Except drops every row of a that matches a row of b on all columns; only north,ink,3
            // does.
            Assert.Equal("region,product,amount|north,pen,5|south,ink,2", Show(Calc("Except(a, b)", "a", sales, "b", reordered)));
            // Booleans compare too: taking away the true row leaves only the false one.
            Assert.Equal("flag|False", Show(Calc("Except(a, b)", "a", Table("flag", new object[] { true }, new object[] { false }), "b", Table("flag", new object[] { true }))));
            Assert.Equal("Datasets don't contain same columns; union is not possible",
                Error("Union(a, RemoveColumn(a, 'amount'))", "a", sales));
            Assert.Equal("Datasets don't contain same columns in Except function",
                Error("Except(a, RemoveColumn(a, 'amount'))", "a", sales));
        }

        [Fact]
        public void Joins()
        {
            DataSet customers = Table("cid,name", new object[] { 1, "Ann" }, new object[] { 2, "Bob" });
            DataSet orders = Table("oid,customer", new object[] { 10, 1 }, new object[] { 11, 3 });
            // Ann's order 10 matches; Bob has no order and order 11 names a customer 3 that does
            // not exist, so the inner join keeps one row.
            Assert.Equal("cid,name,oid,customer|1,Ann,10,1", Show(Calc("InnerJoin(c, o, 'cid == customer')", "c", customers, "o", orders)));
            // LeftJoin keeps every customer but lists the order columns first; Bob's row gets null
            // for oid and customer.
            Assert.Equal("oid,customer,cid,name|10,1,1,Ann|null,null,2,Bob", Show(Calc("LeftJoin(c, o, 'cid == customer')", "c", customers, "o", orders)));
            // RightJoin keeps every order with the customer columns first; order 11 gets null for
            // cid and name.
            Assert.Equal("cid,name,oid,customer|1,Ann,10,1|null,null,11,3", Show(Calc("RightJoin(c, o, 'cid == customer')", "c", customers, "o", orders)));
            // The full outer join keeps the matched row, Bob with null order columns and order 11
            // with null customer columns.
            Assert.Equal("cid,name,oid,customer|1,Ann,10,1|2,Bob,null,null|null,null,11,3", Show(Calc("FullOuterJoin(c, o, 'cid == customer')", "c", customers, "o", orders)));
            // Joining a set with itself fails because every column name collides.
            Assert.StartsWith("Datasets contains same columns in InnerJoin", Error("InnerJoin(c, c, 'true')", "c", customers));
        }

        [Fact]
        public void BuildHierarchy()
        {
            DataSet tree = Table("instance,object,parent",
                new object[] { "i1", "A", "" }, new object[] { "i2", "B", "A" }, new object[] { "i3", "C", "B" }, new object[] { "i4", "C", "A" });
            // hid copies instance, hparent is the instance of the parent object and level counts
            // steps from the root: C under B links to i2, whose parent A is i1, so i3 sits at
            // level 2; the row with an empty parent gets hparent root and level 0.
            Assert.Equal("instance,object,parent,hid,hparent,level|i1,A,,i1,root,0|i2,B,A,i2,i1,1|i3,C,B,i3,i2,2|i4,C,A,i4,i1,1",
                Show(Calc("BuildHierarchy(ds, 'instance', 'object', 'parent', 'hid', 'hparent', 'level')", "ds", tree)));
            Assert.Equal("instance,object,parent,hid,hparent,level|i1,A,,i1,root,0|i4,C,A,i4,i1,1",
                Show(Calc("BuildHierarchy(ds, 'instance', 'object', 'parent', 'hid', 'hparent', 'level', 'object != \\'B\\'')", "ds", tree)));
            DataSet ownParent = Table("instance,object,parent", new object[] { "i1", "A", "" }, new object[] { "i2", "A", "A" });
            // The second row names its own object A as parent; it is linked to the first A, i1, at
            // level 1, not to itself.
            Assert.Equal("instance,object,parent,hid,hparent,level|i1,A,,i1,root,0|i2,A,A,i2,i1,1",
                Show(Calc("BuildHierarchy(ds, 'instance', 'object', 'parent', 'hid', 'hparent', 'level')", "ds", ownParent)));
            Assert.Equal("Level column name was already in the dataset in BuildHierarchy function",
                Error("BuildHierarchy(ds, 'instance', 'object', 'parent', 'hid', 'hparent', 'object')", "ds", tree));
        }

        [Fact]
        public void CompareObjectsOrdersNullsFirstAndRejectsMixedTypes()
        {
            // compareObjects puts null before any value and treats two nulls as equal.
            Assert.Equal(0, DataSetRow.compareObjects(null, null));
            Assert.Equal(-1, DataSetRow.compareObjects(null, 1));
            Assert.Equal(1, DataSetRow.compareObjects("a", null));
            Assert.True(DataSetRow.compareObjects(2L, 10L) < 0);
            Assert.True(DataSetRow.compareObjects(2.5, 1.5) > 0);
            Assert.True(DataSetRow.compareObjects(new DateTime(2024, 1, 1), new DateTime(2023, 1, 1)) > 0);
            Assert.Equal(0, DataSetRow.compareObjects("b", "b"));
            // An int and a long count as different types and throw, even with equal values, rather
            // than being widened to one type.
            Assert.StartsWith("Values evaluated to different types", Assert.Throws<Exception>(() => DataSetRow.compareObjects(1, 1L)).Message);
            DataSet withNull = Table("n", new object[] { 2 }, new object[] { null }, new object[] { 1 });
            // SortBy follows the same order, so the null row comes first.
            Assert.Equal("n|null|1|2", Show(Calc("SortBy(ds, 'n')", "ds", withNull)));
        }
    }
}
