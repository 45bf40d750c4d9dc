/*
 * Exercises the built-in functions of the expression language through one shared engine whose
 * context carries an application version and a customer setting. Calc evaluates a formula with
 * optional parameters, and Text forces a string result. Error returns the innermost exception
 * message, so wrapped failures compare directly. The tests cover text, date, array, aggregate,
 * conversion, encoding, id-splitting and nested-evaluation functions. They also pin the exact
 * result types (int, long, double, char), because Assert.Equal on boxed values compares the type
 * as well as the value.
 */
using System;
using System.Collections.Generic;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.NCalc;
using Xunit;
using static AcceleratorTools.Tests.ExpressionEngineTests;

namespace AcceleratorTools.Tests
{
    public class FunctionTests
    {
        /// <summary>
        /// Static, so every test in the class shares one engine and context. ContextValues reads
        /// the two settings given here.
        /// </summary>
        private static readonly ExpressionEngine engine = NewContext("applicationversion", "2.1", "customer", "ACME").getExpressionEngine();

        private static object Calc(string formula, Dictionary<string, object> parameters = null)
        {
            return engine.evaluateExpressionAsObject(formula, parameters);
        }

        /// <summary>
        /// The message of the innermost exception that the formula throws.
        /// </summary>
        internal static string Error(string formula)
        {
            // GetBaseException follows InnerException to the deepest exception, which skips any
            // wrapping messages the engine adds.
            return Assert.ThrowsAny<Exception>(() => Calc(formula)).GetBaseException().Message;
        }

        private static string Text(string formula)
        {
            return engine.evaluateExpressionAsString(formula);
        }

        [Fact]
        public void BuiltInTextFunctions()
        {
            // Positions count from zero: 'abcde' from 2 is 'cde', and 'c' in 'abcabc' is at 2, or
            // at 5 when the search starts at 3.
            Assert.Equal("cde", Text("Substring('abcde', 2)"));
            Assert.Equal("bc", Text("Substring('abcde', 1, 2)"));
            Assert.Equal(2, Calc("IndexOf('abcabc', 'c')"));
            Assert.Equal(5, Calc("IndexOf('abcabc', 'c', 3)"));
            Assert.Equal('b', Calc("CharAt('abc', 1)"));
            Assert.Equal("a-b-c", Text("Replace('a b c', ' ', '-')"));
            Assert.Equal("x y", Text("Trim('  x y ')"));
            Assert.Equal("abc", Text("ToLower('AbC')"));
            Assert.Equal("ABC", Text("ToUpper('AbC')"));
            Assert.Equal(4, Calc("Length('abcd')"));
            Assert.True(engine.evaluateExpressionAsBoolean("Contains('abcd', 'bc')"));
            // This message keeps the name as written, Substring, unlike the lower-case arraysize
            // in later count and type messages.
            Assert.Equal("Function \"Substring\" doesn't have enough parameters.", Assert.Throws<Exception>(() => Calc("Substring('abc')")).Message);
        }

        [Fact]
        public void BuiltInDateFunctions()
        {
            var date = new DateTime(2024, 1, 31, 10, 30, 0);
            var parameters = new Dictionary<string, object> { { "d", date } };

            Assert.Equal(date, Calc("StringToDate('2024-01-31 10:30', 'yyyy-MM-dd HH:mm')"));
            // Parses without a format string; only the date part is compared, so the time part
            // does not matter.
            Assert.Equal(new DateTime(2024, 1, 31), ((DateTime)Calc("StringToDate('2024-01-31')")).Date);
            // An empty string gives null rather than an error.
            Assert.Null(Calc("StringToDate('')"));
            Assert.StartsWith("Value \"31.1.2024\" cannot be converted", Assert.Throws<Exception>(() => Calc("StringToDate('31.1.2024', 'yyyy-MM-dd')")).Message);
            Assert.Equal("2024-01-31 10-30", Calc("DateToString(d, 'yyyy-MM-dd HH-mm')", parameters));
            // One month after 31 January 2024 clamps to 29 February, the last day of that
            // leap-year month, and keeps 10:30.
            Assert.Equal(new DateTime(2024, 2, 29, 10, 30, 0), Calc("AddMonths(d, 1)", parameters));
            // 1500 milliseconds is 1.5 seconds.
            Assert.Equal(date.AddSeconds(1.5), Calc("AddMilliseconds(d, 1500)", parameters));
            // The result is 1 when the first date is later and 0 when the dates are equal.
            Assert.Equal(1, Calc("CompareDates(d, StringToDate('2024-01-01', 'yyyy-MM-dd'))", parameters));
            Assert.Equal(0, Calc("CompareDates(d, d)", parameters));
            // Allows a minute either way, because DateTime.Now is read separately from the
            // function's own clock read.
            Assert.InRange((DateTime)Calc("CurrentDateTime()"), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(date.Ticks, Calc("GetTicks(d)", parameters));
            Assert.Equal(date.Date, Calc("GetDate(d)", parameters));
            Assert.Equal(2024, Calc("GetYear(d)", parameters));
            Assert.Equal(1, Calc("GetMonth(d)", parameters));
            Assert.Equal(31, Calc("GetDay(d)", parameters));
            Assert.Equal("The first parameter must be datetetime in function \"GetYear\".", Assert.Throws<Exception>(() => Calc("GetYear('2024')")).Message);
            Assert.Equal("The first parameter must be string in function \"StringToDate\".", Assert.Throws<Exception>(() => Calc("StringToDate(5)")).Message);
        }

        [Fact]
        public void ContextValues()
        {
            Assert.Equal("2.1", Text("ApplicationVersion()"));
            Assert.Equal(ContextManager.EXPRESSION_LANGUAGE_VERSION, Text("ExpressionLanguageVersion()"));
            Assert.Equal("ACME", Text("ApplicationSetting('customer')"));
            // An unknown setting name gives null, while an empty name gives the empty string, so
            // the two cases stay distinct.
            Assert.Null(Calc("ApplicationSetting('nosuchsetting')"));
            Assert.Equal("", Calc("ApplicationSetting('')"));
            // The given text becomes the exact exception message.
            Assert.Equal("Stop here", Assert.Throws<Exception>(() => Calc("RaiseError('Stop here')")).Message);
        }

        [Fact]
        public void ArrayFunctions()
        {
            // ToArray splits on the separator, and true as a third argument drops empty items, so
            // 'a,,c' gives 2 items. ArraySize of null is -1, not 0.
            Assert.Equal(3, Calc("ArraySize(ToArray('a,b,c', ','))"));
            Assert.Equal(2, Calc("ArraySize(ToArray('a,,c', ',', true))"));
            Assert.Equal(-1, Calc("ArraySize(NullValue())"));
            // ArrayUnion keeps duplicates, so 'b' appears twice.
            Assert.Equal("a,b,b,c", Text("Concatenate(ArrayUnion(ToArray('a,b', ','), ToArray('b,c', ',')), ',')"));
            Assert.Equal("b", Text("Concatenate(ArrayIntersect(ToArray('a,b', ','), ToArray('b,c', ',')), ',')"));
            Assert.Equal("a", Text("Concatenate(ArrayExcept(ToArray('a,b', ','), ToArray('b,c', ',')), ',')"));
            // ArrayUnique keeps the first occurrence of each value in its original order:
            // 'b,a,b,c,a' becomes 'b,a,c'.
            Assert.Equal("b,a,c", Text("Concatenate(ArrayUnique(ToArray('b,a,b,c,a', ',')), ',')"));
            Assert.Equal("c,b,a", Text("Concatenate(ArrayReverse(ToArray('a,b,c', ',')), ',')"));
            Assert.Equal("a-b-c", Text("Concatenate(ArraySort(ToArray('c,a,b', ',')), '-')"));
            Assert.Equal("b", Text("ItemAt(ToArray('a,b,c', ','), 1)"));
            // An index past the end gives null instead of throwing.
            Assert.Null(Calc("ItemAt(ToArray('a,b,c', ','), 3)"));
            Assert.Equal(2, Calc("IndexOfInArray(ToArray('a,b,c', ','), 'c')"));
            Assert.Equal(-1, Calc("IndexOfInArray(ToArray('a,b,c', ','), 'x')"));
            // Returns the first index in the first array whose item appears in the second array:
            // 'b' at 1.
            Assert.Equal(1, Calc("IndexOfAnyInArray(ToArray('a,b,c', ','), ToArray('x,b,c', ','))"));
            // A null item is written as an empty string between separators, giving '1--3'.
            Assert.Equal("1--3", Calc("Concatenate(array, '-')", new Dictionary<string, object> { { "array", new object[] { 1, null, 3 } } }));
            var arrays = new Dictionary<string, object> { { "arrays", new object[] { new object[] { 1 }, null, new object[] { 2, 3 } } } };
            // Given one array of arrays, ArrayUnion flattens it and skips the null entry. On the
            // next line, a null second argument is skipped the same way.
            Assert.Equal(new object[] { 1, 2, 3 }, Calc("ArrayUnion(arrays)", arrays));
            Assert.Equal(new object[] { "a", "b" }, Calc("ArrayUnion(ToArray('a,b', ','), NullValue())"));
            // ConvertToInt yields a long on success, yet ItemAt, whose index is declared int,
            // accepts it here.
            Assert.Equal("c", Text("ItemAt(ToArray('a,b,c', ','), ConvertToInt('2'))"));
        }

        [Fact]
        public void Aggregates()
        {
            // Sum and Average return double and Count returns int. The items are text and are
            // converted to numbers.
            Assert.Equal(6d, Calc("Sum(ToArray('1,2,3', ','))"));
            Assert.Equal(3, Calc("Count(ToArray('1,2,3', ','))"));
            Assert.Equal(2d, Calc("Average(ToArray('1,2,3', ','))"));
            var withNulls = new Dictionary<string, object> { { "values", new object[] { 1, null, 5 } }, { "nulls", new object[] { null, null } } };
            // Null items are skipped: 1 and 5 sum to 6, count 2 and average 3. An array of only
            // nulls averages to null, and Count of a null array is 0.
            Assert.Equal(6d, Calc("Sum(values)", withNulls));
            Assert.Equal(2, Calc("Count(values)", withNulls));
            Assert.Equal(3d, Calc("Average(values)", withNulls));
            Assert.Null(Calc("Average(nulls)", withNulls));
            Assert.Equal(0, Calc("Count(NullValue())"));
            // One non-numeric item fails the whole sum.
            Assert.Equal("Value \"x\" cannot be converted to numeric", Error("Sum(ToArray('1,x', ','))"));
        }

        [Fact]
        public void ExpressionsOverArrays()
        {
            // The item expression sees index and value, and the extra arguments as argument1 and
            // up. Here index >= 1 keeps 'b' and 'c'.
            Assert.Equal("b,c", Text("Concatenate(ArrayWhere(ToArray('a,b,c', ','), 'index >= argument1', 1), ',')"));
            // Maps each item: ToUpper('a') + 0 gives 'A0'.
            Assert.Equal("A0,B1", Text("Concatenate(Transform(ToArray('a,b', ','), 'ToUpper(value) + index'), ',')"));
            Assert.Equal("x-a,x-b", Text("Concatenate(Transform(ToArray('a,b', ','), 'argument1 + value', 'x-'), ',')"));
            // previousresult is null for the first item and then carries the last result forward.
            // ConvertToInt yields long, so 1+2+3+4 is 10L.
            Assert.Equal(10L, Calc("Loop(ToArray('1,2,3,4', ','), 'IsNull(previousresult) ? ConvertToInt(value) : previousresult + ConvertToInt(value)')"));
            Assert.Null(Calc("ArrayWhere(NullValue(), 'true')"));
        }

        [Fact]
        public void ConversionsAndChecks()
        {
            // The optional second argument is returned when conversion fails; without it,
            // conversion failure throws.
            Assert.Equal(1.5, Calc("ConvertToDouble('1.5')"));
            Assert.Equal(2.5, Calc("ConvertToDouble('x', 2.5)"));
            Assert.Equal("Error in converting \"x\" to double", Error("ConvertToDouble('x')"));
            // A successful ConvertToInt returns long.
            Assert.Equal(42L, Calc("ConvertToInt('42')"));
            // The fallback comes back as int, and on the next line a long fallback also comes back
            // as int 7.
            Assert.Equal(7, Calc("ConvertToInt('x', 7)"));
            Assert.Equal(7, Calc("ConvertToInt('x', ConvertToInt('7'))"));
            Assert.Equal("1.5", Calc("ConvertToString(1.5)"));
            // Coalesce skips null and empty strings and returns 'b'. On the next line, 0 counts as
            // a value and is returned.
            Assert.Equal("b", Calc("Coalesce(NullValue(), '', 'b')"));
            Assert.Equal(0, Calc("Coalesce(NullValue(), 0)"));
            Assert.True((bool)Calc("IsNull(NullValue())"));
            // Only null counts as null; the empty string does not.
            Assert.False((bool)Calc("IsNull('')"));
            // A sign, thousands separator and decimal point are accepted, but trailing letters are
            // not.
            Assert.True((bool)Calc("IsNumeric('-1,000.5')"));
            Assert.False((bool)Calc("IsNumeric('1a')"));
            Assert.Equal("String", Calc("DataType('a')"));
            Assert.Equal("Int32", Calc("DataType(1)"));
            // DataType gives the short .NET type name, or the empty string for null.
            Assert.Equal("", Calc("DataType(NullValue())"));
            // The arguments are the value, then match/result pairs, then a default. Dropping the
            // default leaves a parameter count that does not match.
            Assert.Equal("two", Calc("SwitchCase(2, 1, 'one', 2, 'two', 'other')"));
            Assert.Equal("other", Calc("SwitchCase(3, 1, 'one', 2, 'two', 'other')"));
            Assert.StartsWith("Number of parameters don't match", Error("SwitchCase(3, 1, 'one', 2, 'two')"));
        }

        [Fact]
        public void TextFunctions()
        {
            Assert.True((bool)Calc("StartsWith('abc', 'ab')"));
            // A null text gives false rather than throwing.
            Assert.False((bool)Calc("StartsWith(NullValue(), 'ab')"));
            Assert.True((bool)Calc("EndsWith('abc', 'bc')"));
            Assert.Equal(3, Calc("LastIndexOf('abcabc', 'a')"));
            // With a start index the search runs backwards from it, so from 2 the last 'a' is at
            // 0.
            Assert.Equal(0, Calc("LastIndexOf('abcabc', 'a', 2)"));
            Assert.Equal(0, Calc("LastIndexOf('abcabc', 'a', ConvertToInt('2'))"));
            Assert.Equal("&lt;b&gt;&amp;&quot;", Calc("HtmlEncode('<b>&\"')"));
            Assert.Equal("a+b%26c%3Dd", Calc("UrlEncode('a b&c=d')"));
            // Plain text is wrapped in apostrophes. Text containing both quote kinds is split into
            // concat pieces, each quoted with the other kind, ending with an empty piece.
            Assert.Equal("'abc'", Calc("XPathEncode('abc')"));
            Assert.Equal("concat('ab', \"'\", 'c', '\"', '')", Calc("XPathEncode(text)", new Dictionary<string, object> { { "text", "ab'c\"" } }));
        }

        [Fact]
        public void IdsFromFullIds()
        {
            // The full id is split on dots: the second part is the model id, the third the object
            // id and the fourth the instance id, which is empty when absent.
            Assert.Equal("12", Calc("ModelIdFromFullId('PG.12.34.56')"));
            Assert.Equal("34", Calc("ObjectIdFromFullId('PG.12.34.56')"));
            Assert.Equal("56", Calc("InstanceIdFromFullId('PG.12.34.56')"));
            Assert.Equal("", Calc("InstanceIdFromFullId('PG.12.34')"));
        }

        [Fact]
        public void MetricsDates()
        {
            var parameters = new Dictionary<string, object> { { "d", new DateTime(1900, 1, 1, 12, 0, 0) } };
            // Dates become day numbers with a time fraction. 1 January 1900 at noon is 2.5 and 1.5
            // is noon on 31 December 1899, so day 0 is 30 December 1899.
            Assert.Equal(2.5, Calc("ToMetricsDateFormat(d)", parameters));
            Assert.Equal(new DateTime(1899, 12, 31, 12, 0, 0), Calc("FromMetricsDateFormat(1.5)"));
            // A round trip through both conversions gives back the same date.
            Assert.Equal(new DateTime(2024, 3, 1), Calc("FromMetricsDateFormat(ToMetricsDateFormat(StringToDate('2024-03-01', 'yyyy-MM-dd')))"));
        }

        [Fact]
        public void RandomIsBetweenZeroAndOne()
        {
            Assert.InRange((double)Calc("Random()"), 0d, 1d);
            Assert.NotEqual(Calc("Random()"), Calc("Random()"));
        }

        [Fact]
        public void NestedEvaluation()
        {
            // In Eval the expression itself is argument1, so the extra values are argument2 and
            // argument3: 5 + 10 = 15.
            Assert.Equal(15, Calc("Eval('argument2 + argument3', 5, 10)"));
            // The expression is followed by name/value pairs, so the total count must be odd, and
            // a name may appear only once.
            Assert.Equal(7, Calc("EvalWithNamedArguments('a * b + 1', 'a', 2, 'b', 3)"));
            Assert.StartsWith("Function EvalWithNamedArguments must have odd number", Error("EvalWithNamedArguments('a', 'a')"));
            Assert.StartsWith("There is already added an argument", Error("EvalWithNamedArguments('a', 'a', 1, 'a', 2)"));
            // Eval wraps the syntax error one level down, so its own message is on InnerException.
            Assert.StartsWith("Error in function Eval when evaluating expression", Assert.ThrowsAny<Exception>(() => Calc("Eval('1 +* 2')")).InnerException.Message);
            // Counts the nodes of the tree 1 -> 2 -> 3 by recursing while the node is below argument1.
            object count = Calc("ExecuteRecursion('Sum(recursionresult) + 1', 'currentrecursionstep < argument1 ? Transform(ToArray(\\'x\\', \\',\\'), \\'argument1 + 1\\', currentrecursionstep) : ToArray(\\'\\', \\',\\', true)', 1, false, 3)");
            Assert.Equal(3d, count);
        }

        [Fact]
        public void ParameterCountAndTypesAreChecked()
        {
            // Count and declared types are checked before the function runs. The messages use the
            // lower-case function name and a 1-based parameter position.
            Assert.Equal("Function \"arraysize\" doesn't have enough parameters.", Error("ArraySize()"));
            Assert.Equal("In function \"itemat\" 2. parameter type must be \"int\". Type \"string\" was encountered.", Error("ItemAt(ToArray('a', ','), '1')"));
            Assert.Equal("In function \"arraysize\" 1. parameter type must be \"object[]\". Type \"string\" was encountered.", Error("ArraySize('a')"));
            // A null passes any declared type, and missing optional parameters are padded with null.
            Assert.Null(Calc("ItemAt(NullValue(), 0)"));
            // Without the optional third argument, empty items are kept.
            Assert.Equal(new[] { "a", "", "b" }, Calc("ToArray('a,,b', ',')"));
        }
    }
}
