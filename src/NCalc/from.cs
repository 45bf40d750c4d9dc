/*
 * Runs one web service object query from four or five string arguments and turns the result
 * objects into a DataSet. The column names come from parsing the attribute expression in the
 * fourth argument, not from the result. After the query, evaluate calls parseQueriedAttributes and
 * then fills one row per result object by looking up its id and named values by those column
 * names. Returned values that match no column are dropped, and columns with no matching value stay
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Custom user-defined function implementation.
    ///
    /// Usage: From(*RootExpression,*ChildExpression,*SortExpression,*AttributeExpression,*OptionsExpression)
    /// </summary>
    public class from : CustomFunctionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="from" /> class.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="context">The context.</param>
        public from(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 4, new string[] {"string", "string", "string", "string", "string"})
        {
        } // Constructor

        /// <summary>
        /// Evaluates this instance.
        /// </summary>
        /// <returns></returns>
        public override object evaluate()
        {
            // The options argument is optional, since the base class is given four as the minimum
            // count; a missing or null fifth argument becomes an empty string.
            string options = (parameters.Length > 4 && parameters[4] != null)
                ? (string) parameters[4]
                : "";
            ResultSet rs = this.context.getWebServiceClient().queryObjects(
                (string) parameters[0],
                (string) parameters[1],
                (string) parameters[2],
                (string) parameters[3],
                options
                );
            string[] outCols = this.parseQueriedAttributes();
            // An empty column list is an error rather than an empty dataset, and it is only
            // checked after the query has already run.
            if (outCols == null || outCols.Length == 0)
                throw new Exception("Dataset contains no columns; some attributes need to be defined.");

            DataSet ds = new DataSet(outCols);

            // A missing result still yields a dataset with the parsed columns and no rows.
            if (rs == null || rs.ChildElements == null)
                return ds;
            for (int i = 0; i < rs.ChildElements.Length; i++)
            {
                object[] row = new object[outCols.Length];

                Dictionary<string, string> attribs = new Dictionary<string, string>();
                // The object id is stored first under the key "id", so an "id" column is filled
                // from it; a returned value element also named id would overwrite it.
                attribs["id"] = ((ResultObject) rs.ChildElements[i]).Id;
                if (rs.ChildElements[i].ChildElements != null)
                {
                    for (int j = 0; j < rs.ChildElements[i].ChildElements.Length; j++)
                    {
                        attribs[((ValueElement) ((ResultObject) rs.ChildElements[i]).ChildElements[j]).Name] =
                            ((ValueElement) ((ResultObject) rs.ChildElements[i]).ChildElements[j]).Value;
                    }
                }
                for (int j = 0; j < outCols.Length; j++)
                {
                    if (attribs.ContainsKey(outCols[j]))
                    {
                        row[j] = attribs[outCols[j]];
                    }
                    else
                    {
                        row[j] = null;
                    }
                }
                ds.addRow(row);
            }
            return ds;
        } // evaluate()
        /// <summary>
        /// Splits the attribute expression into column names. A plain comma-separated name is used
        /// as it stands. A name followed by parentheses uses the value of an as="..." option inside
        /// them when there is one, and otherwise the name before the parenthesis. Trace for
        /// a,b(as="c"),d: the comma comes before the parenthesis, so "a" is taken; next the
        /// parenthesis comes first and its inside holds as="c", so "c" is taken; then only d is
        /// left. Result: a, c, d.
        /// </summary>
        private string[] parseQueriedAttributes()
        {
            string attributes = (string) this.parameters[3];

            attributes = ExpressionEngine.replaceQuotationMarks(attributes);
            int startIndex = 0;
            var outColumns = new List<string>();
            while (startIndex < attributes.Length)
            {
                int indexOfRelation = attributes.IndexOf("(", startIndex);
                int indexOfSeparator = attributes.IndexOf(",", startIndex);
                if (indexOfRelation == -1 && indexOfSeparator == -1)
                {
                    outColumns.Add(attributes.Substring(startIndex).Trim());
                    startIndex = attributes.Length;
                }

                else if ((indexOfSeparator != -1 && indexOfSeparator < indexOfRelation) || indexOfRelation == -1)
                {
                    outColumns.Add(attributes.Substring(startIndex, indexOfSeparator - startIndex).Trim());
                    startIndex = indexOfSeparator + 1;
                }
                else
                {
                    int indexOfRelationEnd = attributes.IndexOf(")", indexOfRelation);
                    string inside = attributes.Substring(indexOfRelation + 1, indexOfRelationEnd - indexOfRelation-1);
                    if (inside.Contains("as=\""))
                    {
                        int indexOfAs = inside.IndexOf("as=\"")+4;
                        int indexOfClose = inside.IndexOf("\"", indexOfAs);
                        outColumns.Add(inside.Substring(indexOfAs, indexOfClose - indexOfAs).Trim());
                    }
                    else
                    {
                        outColumns.Add(attributes.Substring(startIndex, indexOfRelation - startIndex).Trim());    
                    }                    
                    // Skips the closing parenthesis and one more character, which is taken to be
                    // the comma after it.
                    startIndex = indexOfRelationEnd + 2;
                }                
            }
            return outColumns.ToArray();
        }
    } // class from
} // namespace SELVANO.SELVANOSuite.NCalc
