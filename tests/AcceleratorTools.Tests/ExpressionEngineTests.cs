/*
 * Tests the expression engine that a ContextManager hands out. Formulas are evaluated with or
 * without a parameter dictionary, either as plain objects or coerced to string or boolean, and a
 * parsed expression can be reused with new parameters. NewContext and Eval build a fresh context
 * from flat key/value setting pairs, and Eval disposes that context after one evaluation. The
 * error tests check message prefixes for syntax, result-type and failing-function errors. A nested
 * namespace holds a custom function class that the engine finds only when a context setting names
 * that namespace.
 */
using System;
using System.Collections.Generic;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.NCalc;
using Xunit;

namespace AcceleratorTools.Tests
{
    public class ExpressionEngineTests
    {
        /// <summary>
        /// Reads the settings as key, value, key, value. An odd trailing key has no value and is
        /// dropped, and a repeated key keeps its last value.
        /// </summary>
        internal static ContextManager NewContext(params string[] settings)
        {
            var parameters = new Dictionary<string, string>();
            for (int i = 0; i + 1 < settings.Length; i += 2) parameters[settings[i]] = settings[i + 1];
            return new ContextManager(parameters);
        }

        internal static object Eval(string formula, params string[] settings)
        {
            // Disposes the context as soon as the single evaluation returns.
            using (var context = NewContext(settings))
                return context.getExpressionEngine().evaluateExpressionAsObject(formula);
        }

        [Fact]
        public void EvaluatesFormulasWithParameters()
        {
            ExpressionEngine engine = NewContext().getExpressionEngine();
            var parameters = new Dictionary<string, object> { { "a", 2 }, { "name", "World" } };

            Assert.Equal(7, engine.evaluateExpressionAsObject("a * 3 + 1", parameters));
            Assert.Equal("Hello World", engine.evaluateExpressionAsString("'Hello ' + name", parameters));
            Assert.True(engine.evaluateExpressionAsBoolean("a > 1 && name == 'World'", parameters));
            // The formula delimits its strings with typographic quotes rather than apostrophes,
            // and the test expects the engine to accept them.
            Assert.Equal("axc", engine.evaluateExpressionAsString("Replace(‘abc’, ‘b’, ‘x’)"));

            // Parses once and evaluates twice with different values for text: Length('abc') * 2 =
            // 6 and Length('abcd') * 2 = 8.
            NCalc.Expression expression = engine.convertToExpression("Length(text) * 2");
            Assert.Equal(6, engine.evaluateExpression(expression, new Dictionary<string, object> { { "text", "abc" } }));
            Assert.Equal(8, engine.evaluateExpression(expression, new Dictionary<string, object> { { "text", "abcd" } }));
        }

        [Fact]
        public void ReportsSyntaxTypeAndFunctionErrors()
        {
            ExpressionEngine engine = NewContext().getExpressionEngine();

            Assert.StartsWith("Syntax error in expression", Assert.Throws<Exception>(() => engine.evaluateExpressionAsObject("1 +* (2")).Message);
            Assert.StartsWith("Expression was not evaluated as string", Assert.Throws<Exception>(() => engine.evaluateExpressionAsString("1 + 2")).Message);
            Assert.StartsWith("Expression was not evaluated as boolean", Assert.Throws<Exception>(() => engine.evaluateExpressionAsBoolean("'yes'")).Message);
            Assert.ThrowsAny<Exception>(() => engine.evaluateExpressionAsObject("NoSuchFunction(1)"));
            // The wrapping message names the failing function in lower case.
            Exception failed = Assert.Throws<Exception>(() => engine.evaluateExpressionAsObject("ArraySize('not an array')"));
            Assert.Equal("Error in calculating function \"arraysize\"", failed.Message);
        }

        [Fact]
        public void FindsSolutionSpecificFunctions()
        {
            // The solutionspecificcustomfunctionsnamespace setting points the engine at the
            // namespace below, where twice doubles its argument. Without the setting, the same
            // formula throws.
            object result = Eval("Twice(21)", "solutionspecificcustomfunctionsnamespace", "AcceleratorTools.Tests.SolutionFunctions");
            Assert.Equal(42, result);
            Assert.ThrowsAny<Exception>(() => Eval("Twice(21)"));
        }
    }
}

namespace AcceleratorTools.Tests.SolutionFunctions
{
    /// <summary>
    /// The formula Twice resolves to this lower-case class. The base constructor is given one
    /// parameter of declared type int, which is why evaluate can cast parameters[0] to int.
    /// </summary>
    public class twice : CustomFunctionBase
    {
        public twice(NCalc.FunctionArgs args, IContextManager context) : base(args, context, 1, "int") { }
        public override object evaluate()
        {
            return (int)parameters[0] * 2;
        }
    }
}
