/*
 * Evaluates NCalc expression text and adds functions to NCalc that are resolved by name at
 * evaluation time. Text is passed through replaceQuotationMarks and wrapped in an NCalc Expression
 * with customFunctions attached to its EvaluateFunction event. It may then be given named
 * parameters, is checked for syntax errors and is evaluated, and NCalc failures are rethrown with
 * the expression text. customFunctions first looks for a CustomFunctionBase subclass named after
 * the function, using tryFindType and a cache that every call on the engine shares under a lock.
 * If there is none, it handles a fixed set of string, date, query and utility names itself.
 * Function classes receive the engine's context and can reach an expression engine through it, as
 * average and loop do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// This class handles logic related to calculation of expressions
    /// </summary>
    public class ExpressionEngine
    {
        /// <summary>
        /// Passed to every function class this engine builds, and used directly for the web service
        /// client and the application version.
        /// </summary>
        private IContextManager context;
        /// <summary>
        /// When non-empty, this namespace is searched first, across all loaded assemblies, for a
        /// class matching the lowercased function name; a match there shadows both the fixed
        /// namespace and every built-in name handled below.
        /// </summary>
        private string solutionSpecificCustomFunctionsNamespace;
        // Cache for caching Type objects retrieved with Type.GetType
        Dictionary<string, Type> typeCache;

        /// <summary>
        /// The type cache starts empty for each engine, so each engine resolves a function name by
        /// reflection once and reuses the answer, misses included.
        /// </summary>
        public ExpressionEngine(IContextManager context, string solutionSpecificCustomFunctionsNamespace)
        {
            this.context = context;
            this.solutionSpecificCustomFunctionsNamespace = solutionSpecificCustomFunctionsNamespace;
            this.typeCache = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Handler for NCalc's EvaluateFunction event, attached in evaluateExpressionAsObject and
        /// convertToExpression. It answers by setting args.Result; a name that matches no class and
        /// no branch below leaves Result unset. Arguments are evaluated only when a branch calls
        /// Parameters[i].Evaluate(), so a branch evaluates just the arguments it uses.
        /// </summary>
        public void customFunctions(string name, global::NCalc.FunctionArgs args)
        {
            // Lowercasing makes function names case-insensitive, and it also means function
            // classes must have all-lowercase names, such as arrayunion, to be found.
            name = name.ToLower();
            // If the namespace is set but tryFindType finds nothing there, it leaves this variable
            // null and the else branch tries the fixed namespace. Type.GetType without an assembly
            // name looks only in the executing assembly and the core library.
            Type customFunctionType = null;
            
            // If custom functions namespace is given and custom function is found using solution specific functions namespace
            if (!string.IsNullOrEmpty(solutionSpecificCustomFunctionsNamespace) && tryFindType(solutionSpecificCustomFunctionsNamespace + "." + name, out customFunctionType)) { }
            // Otherwise, take from accelerator tools namespace
            else customFunctionType = Type.GetType("SELVANO.SELVANOSuite.NCalc." + name);

            if (customFunctionType != null)
            {
                // Each class is built through a constructor taking (FunctionArgs, IContextManager)
                // in that order; a type without one fails in CreateInstance and is reported
                // through the wrapper below.
                object[] parameters = new object[] { args, context };
                try
                {
                    CustomFunctionBase customFunction = (CustomFunctionBase) Activator.CreateInstance(customFunctionType, parameters);
                    args.Result = customFunction.evaluate();
                }
                catch(Exception ex)
                {
                    // A failure from construction, from the cast to CustomFunctionBase or from
                    // evaluate is rethrown with the function name and the original as inner
                    // exception.
                    throw new Exception("Error in calculating function \"" + name + "\"", ex);
                }                
            }
            else if (name == "getportalurl")
            {
                // The three arguments are converted to strings with the invariant culture and
                // passed in order to the web service client's getPortalUrl.
                if (args.Parameters.Length < 3) throw new Exception("Function \"GetPortalUrl\" doesn't have enough parameters.");
                args.Result = context.getWebServiceClient().getPortalUrl(
                    Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                    Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                    Convert.ToString(args.Parameters[2].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (name == "queryobjectscount")
            {
                if (args.Parameters.Length < 3) throw new Exception("Function \"QueryObjectsCount\" doesn't have enough parameters.");
                // The first two arguments fill the first two slots; the third slot gets an empty
                // string, the fourth the fixed "id", and the caller's third argument goes last.
                var resultSet = context.getWebServiceClient().queryObjects(
                    Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                    Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                    "", "id",
                    Convert.ToString(args.Parameters[2].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
                // A null result set and a count of zero or less both give 0.
                args.Result = resultSet != null && resultSet.TotalResultsReturned > 0 ? resultSet.TotalResultsReturned : 0;
            }
            else if (name == "queryobjectssum")
            {
                // Here the third argument fills the slot that queryobjectscount fills with "id",
                // and the fourth takes the last slot, where count puts its third argument.
                if (args.Parameters.Length < 4) throw new Exception("Function \"QueryObjectsSum\" doesn't have enough parameters.");
                Double sum = 0;
                var resultSet = context.getWebServiceClient().queryObjects(
                    Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                    Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                    "",
                    Convert.ToString(args.Parameters[2].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                    Convert.ToString(args.Parameters[3].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
                // The loop condition rechecks for nulls on every pass, so a null result set or a
                // null child list leaves the sum at 0.
                for (int i = 0; resultSet != null && resultSet.ChildElements != null && i < resultSet.ChildElements.Length; i++)
                {
                    // Rows with no child elements are skipped; otherwise only the first child's
                    // Value is read, so each row adds at most one number.
                    if (resultSet.ChildElements[i].ChildElements.Length > 0)
                    {
                        string valStr = ((AcceleratorTools.SELVANOWebService.ValueElement)((AcceleratorTools.SELVANOWebService.ResultObject)resultSet.ChildElements[i]).ChildElements[0]).Value;
                        Double val = 0;
                        // NumberStyles.Any with the invariant culture accepts signs, thousands
                        // separators and exponents, so "1,234.5" adds 1234.5. Text that still
                        // fails, including an empty or null value, aborts the whole sum.
                        if (!Double.TryParse(valStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
                        {
                            throw new Exception("Value \"" + valStr + "\" cannot be converted to numeric in QueryObjectsSum function");
                        }
                        sum = sum + val;
                    }
                }
                args.Result = sum;
            }
            else if (name == "queryobjectsaverage")
            {
                // Get sum
                customFunctions("queryobjectssum", args);
                // This must be read before the next call, because queryobjectscount overwrites
                // args.Result. Count takes the options as its third parameter, which is parameter 3
                // here. For example, sum 10 and count 4 give 2.5.
                Double sum = (Double)args.Result;
                // This replaces Parameters on the same args object NCalc handed in, so after this
                // branch it holds the three-item list.
                args.Parameters = new global::NCalc.Expression[] { args.Parameters[0], args.Parameters[1], args.Parameters[3] };
                customFunctions("queryobjectscount", args);
                int count = (int)args.Result;
                // Zero matching objects give null rather than a division by zero.
                if (count == 0) args.Result = null;
                else args.Result = sum / count;
            }
            else if (name == "substring")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"Substring\" doesn't have enough parameters.");
                // Two arguments take the rest of the string from the start index; three take that
                // many characters, so Substring("abcdef", 2, 3) gives "cde". An index or length
                // past the end throws ArgumentOutOfRangeException.
                if (args.Parameters.Length == 2)
                {
                    args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture)
                        .Substring(Convert.ToInt32(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture)
                        .Substring(
                        Convert.ToInt32(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                        Convert.ToInt32(args.Parameters[2].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            else if (name == "indexof")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"IndexOf\" doesn't have enough parameters.");
                // The result is -1 when the text is absent, and the search follows the current
                // culture's comparison rules. An optional third argument sets where the search
                // starts, so IndexOf("abcabc", "c", 3) gives 5.
                if (args.Parameters.Length == 2)
                {
                    args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture)
                        .IndexOf(Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture)
                        .IndexOf(
                        Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                        Convert.ToInt32(args.Parameters[2].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            else if (name == "charat")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"CharAt\" doesn't have enough parameters.");
                // The index is zero-based and the result is a single char, not a string. An index
                // outside the text throws IndexOutOfRangeException. The first argument is
                // converted without the invariant culture.
                args.Result = Convert.ToString(args.Parameters[0].Evaluate())[Convert.ToInt32(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture)];
            }
            else if (name == "replace")
            {
                if (args.Parameters.Length < 3) throw new Exception("Function \"Replace\" doesn't have enough parameters.");
                // String.Replace replaces every occurrence, and an empty search string makes it
                // throw ArgumentException.
                args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture)
                    .Replace(
                        Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture),
                        Convert.ToString(args.Parameters[2].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (name == "trim")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"Trim\" doesn't have enough parameters.");
                args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture).Trim();
            }
            else if (name == "tolower")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"ToLower\" doesn't have enough parameters.");
                // ToLower and ToUpper here follow the current culture's casing rules.
                args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture).ToLower();
            }
            else if (name == "toupper")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"ToUpper\" doesn't have enough parameters.");
                args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture).ToUpper();
            }
            else if (name == "length")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"Length\" doesn't have enough parameters.");
                // A null argument converts to an empty string, so Length gives 0 for it.
                args.Result = Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture).Length;
            }
            else if (name == "contains")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"Contains\" doesn't have enough parameters.");
                // String.Contains compares ordinally, so the match is case-sensitive.
                args.Result =
                    Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture)
                        .Contains(Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));

            }

            // DATETIME RELATED FUNCTIONS
            else if (name == "stringtodate")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"StringToDate\" doesn't have enough parameters.");
                var valueObject = args.Parameters[0].Evaluate();
                // Unlike the string functions above, the value is not converted: a number or date
                // argument is rejected here.
                if (!(valueObject is String )) throw new Exception("The first parameter must be string in function \"StringToDate\".");
                String value = (String) valueObject;
                // Empty text gives null, so a missing date passes through without an error.
                if (String.IsNullOrEmpty(value))
                {
                    args.Result = null;
                }
                else if (args.Parameters.Length == 1)
                {
                    // With no format, the text must be in XML Schema dateTime form; it is
                    // converted to local time, and malformed text makes XmlConvert throw
                    // FormatException.
                    args.Result = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Local);
                }
                else
                {
                    String format = Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture);
                    DateTime dateTime;
                    // With a format, the text must match it exactly under the invariant culture;
                    // for example, format "dd.MM.yyyy" needs a two-digit day and month.
                    if (!DateTime.TryParseExact(value, format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out dateTime))
                    {
                        throw new Exception("Value \"" + value + "\" cannot be converted to date in StringToDate function");
                    }
                    args.Result = dateTime;
                }
            }
            else if (name == "datetostring")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"DateToString\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetime in function \"DateToString\".");
                // The format is applied with the current culture, so month names and separators
                // follow the thread's culture.
                args.Result = ((DateTime)dateTimeObject).ToString(Convert.ToString(args.Parameters[1].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (name == "addmonths")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"AddMonths\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                var monthsObject = args.Parameters[1].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"AddMilliseconds\".");
                // AddMonths keeps the day unless the target month is shorter, in which case it
                // uses that month's last day. A fractional month count is rounded by
                // Convert.ToInt32.
                args.Result = ((DateTime)dateTimeObject).AddMonths(Convert.ToInt32(monthsObject, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (name == "addmilliseconds")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"AddMilliseconds\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                var millisecondsObject = args.Parameters[1].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"AddMilliseconds\".");
                args.Result = ((DateTime)dateTimeObject).AddMilliseconds(Convert.ToDouble(millisecondsObject, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (name == "comparedates")
            {
                if (args.Parameters.Length < 2) throw new Exception("Function \"CompareDates\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                var dateTimeObject2 = args.Parameters[1].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"AddMilliseconds\".");
                if (!(dateTimeObject2 is DateTime)) throw new Exception("The second parameter must be datetetime in function \"AddMilliseconds\".");
                // CompareTo returns a negative number, zero or a positive number when the first
                // date is earlier, equal or later. It compares ticks only and ignores whether each
                // value is local or UTC.
                args.Result = ((DateTime)dateTimeObject).CompareTo((DateTime)dateTimeObject2);
            }
            else if (name == "currentdatetime")
            {
                // The local clock is read at evaluation time and any arguments are ignored, so
                // repeated evaluations of one expression give different values.
                args.Result = DateTime.Now;
            }
            else if (name == "getticks")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"GetDateTicks\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"GetDateTicks\".");
                // Ticks count 100-nanosecond units and are returned as a long.
                args.Result = ((DateTime)dateTimeObject).Ticks;
            }
            else if (name == "getdate")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"GetDateComponent\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"GetDateComponent\".");
                // Date keeps the calendar date and sets the time of day to midnight.
                args.Result = ((DateTime)dateTimeObject).Date;
            }
            else if (name == "getyear")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"GetYear\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"GetYear\".");
                args.Result = ((DateTime)dateTimeObject).Year;
            }
            else if (name == "getmonth")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"GetMonth\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"GetMonth\".");
                args.Result = ((DateTime)dateTimeObject).Month;
            }
            else if (name == "getday")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"GetDay\" doesn't have enough parameters.");
                var dateTimeObject = args.Parameters[0].Evaluate();
                if (!(dateTimeObject is DateTime)) throw new Exception("The first parameter must be datetetime in function \"GetDay\".");
                args.Result = ((DateTime)dateTimeObject).Day;
            }
            else if (name == "applicationversion")
            {
                // The version text comes from the context and needs no arguments.
                args.Result = this.context.getApplicationVersion();
            }
            else if (name == "raiseerror")
            {
                if (args.Parameters.Length < 1) throw new Exception("Function \"RaiseError\" doesn't have enough parameters.");
                // This branch always throws with the first argument as message, which lets an
                // expression stop evaluation with its own text.
                throw new Exception(Convert.ToString(args.Parameters[0].Evaluate(), System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Evaluates given expression as any object. User can additionally give parameters which are used in expression
        /// calculation.
        /// </summary>
        /// <param name="inputString"> Expression to be evaluated </param>
        /// <param name="parameters"> Dictionary containing the parameters and their values </param>
        public object evaluateExpressionAsObject(string inputString, Dictionary<string,object> parameters = null)
        {
            // Null or empty input is returned unchanged rather than parsed, so "" evaluates to ""
            // and null to null.
            if (String.IsNullOrEmpty(inputString)) return inputString;
            // Replace possible Unicode (Word) quotation marks with standard ASCII characters 
            inputString = replaceQuotationMarks(inputString);
            // A new Expression is built on every call, so no parameters from earlier evaluations
            // carry over.
            global::NCalc.Expression expression = new global::NCalc.Expression(inputString);
            expression.EvaluateFunction += new global::NCalc.EvaluateFunctionHandler(customFunctions);
            if(parameters != null)
            {
                foreach(string name in parameters.Keys)
                {
                    // Each entry becomes a named value the expression can refer to, such as the
                    // index, previousresult and value entries that loop passes for each item.
                    expression.Parameters[name] = parameters[name];
                }
            }
            
            // HasErrors parses the text first, so syntax errors are reported with the parser's
            // message before any function runs.
            if (expression.HasErrors()) throw new Exception("Syntax error in expression \"" + inputString + "\". Description: " + expression.Error);
            try
            {
                return expression.Evaluate();
            }
            catch (global::NCalc.EvaluationException ex)
            {
                throw new Exception("Error when evaluating expression \"" + inputString + "\". Description: " + expression.Error,
                    ex);
            }
            catch (System.ArgumentException ex)
            {
                // The reserved-names hint is given for every ArgumentException raised during
                // evaluation.
                throw new Exception("Error in arguments for expression \"" + inputString +
                    "\". Note that it's not possible to use reserved names for arguments.", ex);
            }
        }

        /// <summary>
        /// Evaluates an expression. User can additionally give parameters which are used in expression
        /// calculation.
        /// </summary>
        /// <param name="expression"> Expression to be evaluated </param>
        /// <param name="parameters"> Dictionary containing the parameters and their values </param>
        public object evaluateExpression(global::NCalc.Expression expression, Dictionary<string, object> parameters = null)
        {
            // Null returns null. Unlike the string version, this one attaches no handler, so
            // custom functions only work if the Expression came from convertToExpression.
            if (expression == null) return null;
            if (parameters != null)
            {
                foreach (string name in parameters.Keys)
                {
                    // Parameters are written into the Expression object itself, so they stay set
                    // for later calls on the same object unless overwritten.
                    expression.Parameters[name] = parameters[name];
                }
            }

            if (expression.HasErrors()) throw new Exception("Syntax error in expression \"" + expression.ParsedExpression + "\". Description: " + expression.Error);
            try
            {
                return expression.Evaluate();
            }
            catch (global::NCalc.EvaluationException ex)
            {
                throw new Exception("Evaluation error in expression \"" + expression.ParsedExpression + "\". Description: " + expression.Error,
                    ex);
            }
            catch (System.ArgumentException ex)
            {
                throw new Exception("Error in arguments for expression \"" + expression.ParsedExpression +
                    "\". Note that it's not possible to use reserved names for arguments.", ex);
            }
        }

        /// <summary>
        /// Evaluates expression as a string. Throws an exception if evaluated expression is not a string.
        /// </summary>
        public string evaluateExpressionAsString(string expression, Dictionary<string, object> parameters = null)
        {
            // Empty text evaluates to itself and passes as a string, while null input gives null
            // and throws here.
            object result = evaluateExpressionAsObject(expression, parameters);
            if (!(result is string)) throw new Exception("Expression was not evaluated as string. Expression: " + expression);
            return (string) result;
        }

        /// <summary>
        /// Evaluates expression as a boolean. Throws an exception if evaluated expression is not a boolean.
        /// </summary>
        public bool evaluateExpressionAsBoolean(string expression, Dictionary<string, object> parameters = null)
        {
            object result = evaluateExpressionAsObject(expression, parameters);
            // Null or empty input, and results such as the number 1, are rejected rather than
            // converted.
            if (!(result is bool)) throw new Exception("Expression was not evaluated as boolean. Expression: " + expression);
            return (bool) result;
        }

        /// <summary>
        /// Converts given string to Expression object so that it can be evaluated later.
        /// </summary>
        public global::NCalc.Expression convertToExpression(string inputString)
        {
            // Only null returns early; an empty string still becomes an Expression.
            if (inputString == null) return null;
            // Replace possible Unicode (Word) quotation marks with standard ASCII characters 
            inputString = replaceQuotationMarks(inputString);
            global::NCalc.Expression expression = new global::NCalc.Expression(inputString);
            // The handler is attached here because evaluateExpression does not attach one; parsing
            // and evaluation happen later.
            expression.EvaluateFunction += new global::NCalc.EvaluateFunctionHandler(customFunctions);
            return expression;
        }

        /// <summary>
        /// A static method, so it is usable without an engine. It maps the curly single quotes to '
        /// and the curly double quotes to ", so pasted typographic quotes parse like plain ones.
        /// </summary>
        public static string replaceQuotationMarks(string input)
        {
            if (input == null) return null;
            return input.Replace('’', '\'').Replace('‘', '\'').Replace('“', '"').Replace('”', '"');
            
        }

        /// <summary>
        /// tryFindType can be used to find a type with the specified name that resides in any of the assemblies loaded into
        /// the current application domain.
        /// </summary>
        /// <param name="typeName">Name of the type to locate</param>
        /// <param name="t">Type instance to be returned. t will be null if not found.</param>
        /// <returns>true if a type instance with the specified name is found. false otherwise</returns>
        public bool tryFindType(string typeName, out Type t)
        {
            // The lock makes lookups and inserts on the cache happen one at a time when several
            // threads share an engine; the assembly scan also runs inside it.
            lock (typeCache)
            {
                if (!typeCache.TryGetValue(typeName, out t))
                {
                    // Assemblies are scanned in the order GetAssemblies returns them, and the
                    // first one that defines the name wins.
                    foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        t = a.GetType(typeName);
                        if (t != null) break;
                    }
                    // Misses are cached as null, so a type in an assembly loaded after the first
                    // lookup is never found for that name.
                    typeCache[typeName] = t; // t might be null
                }
            }
            return t != null;
        }
    }
}
