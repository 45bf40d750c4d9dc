// Evaluates formulas with the library: name=value arguments are the settings, every other
// argument is a formula whose result is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.NCalc;

namespace Evaluate
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = new Dictionary<string, string>();
            var formulas = new List<string>();
            foreach (string arg in args)
            {
                // A setting is a word, "=", then any text; the lookahead keeps "a==b" a formula,
                // and "x = 1" with spaces also stays a formula. Singleline lets a value span
                // lines.
                Match setting = Regex.Match(arg, @"^(\w+)=(?!=)(.*)$", RegexOptions.Singleline);
                // A repeated name keeps its last value.
                if (setting.Success) settings[setting.Groups[1].Value] = setting.Groups[2].Value;
                else formulas.Add(arg);
            }
            // One context, built from all the settings, serves every formula and is disposed after
            // the last one.
            using (var context = new ContextManager(settings))
            {
                foreach (string formula in formulas)
                {
                    try
                    {
                        Console.WriteLine(Show(context.getExpressionEngine().evaluateExpressionAsObject(formula)));
                    }
                    catch (Exception ex)
                    {
                        // A failing formula prints its message and each inner exception's message,
                        // one per line, and then the next formula runs.
                        for (Exception error = ex; error != null; error = error.InnerException) Console.WriteLine(error.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a result into text recursively: a data set becomes a header of column names plus
        /// one line a row, and other sequences become a comma list.
        /// </summary>
        private static string Show(object value)
        {
            if (value == null) return "null";
            if (value is DataSet dataSet)
            {
                var lines = new List<string> { string.Join(", ", dataSet.getColumns()) };
                for (int i = 0; i < dataSet.rowsCount(); i++) lines.Add(string.Join(", ", dataSet.getRow(i).getData().Select(Show)));
                return string.Join(Environment.NewLine, lines);
            }
            // Strings are excluded so that they print whole rather than as separate characters.
            if (value is IEnumerable items && !(value is string)) return string.Join(", ", items.Cast<object>().Select(Show));
            // Invariant culture prints 1.5 as "1.5" on every machine.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
