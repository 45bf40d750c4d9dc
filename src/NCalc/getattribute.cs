/*
 * Returns one attribute's values from the web service as a single string. With no relations to
 * follow and a single id, it makes one direct attribute call. Otherwise it walks the
 * comma-separated relation names in order, replacing the current id set at each step with the ids
 * of related objects found by a query. It then queries the attribute on the resulting ids and
 * joins the non-empty values with the separator. The constructor evaluates the arguments into
 * invariant-culture strings, and evaluate only reads those fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Custom user-defined function implementation.
    /// 
    /// Returns attribute values from web service
    /// </summary>
    public class getattribute : CustomFunctionBase
    {
        /// <summary>
        /// Only the first entry is used, to join ids inside the bracketed id list sent to
        /// queryObjects.
        /// </summary>
        public static string[] WEB_SERVICE_SEPARATOR = new string[] { "," };
        public static char[] INPUT_SEPARATOR = new char[] { ',' };

        private string objectid;
        private string attribute;
        private string options;

        /// <summary>
        /// Optional arguments: followrelations stays null when not given, separator defaults to an
        /// empty string so values are joined with nothing between them, and sortby is passed to
        /// each queryObjects call.
        /// </summary>
        private string followrelations = null;
        private string separator = "";
        private string sortby = "";
        public getattribute(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 3, new string[] { "string", "string", "string", "string", "string", "string" })
        {
            // These read args.Parameters directly rather than the base class's parameters array;
            // the first three are covered by the base minimum count of three.
            objectid = Convert.ToString(args.Parameters[0].Evaluate(), CultureInfo.InvariantCulture);
            attribute = Convert.ToString(args.Parameters[1].Evaluate(), CultureInfo.InvariantCulture);
            options = Convert.ToString(args.Parameters[2].Evaluate(), CultureInfo.InvariantCulture);
            if (args.Parameters.Length > 3)
                followrelations = Convert.ToString(args.Parameters[3].Evaluate(), CultureInfo.InvariantCulture);
            if (args.Parameters.Length > 4)
                separator = Convert.ToString(args.Parameters[4].Evaluate(), CultureInfo.InvariantCulture);
            if (args.Parameters.Length > 5)
                this.sortby = Convert.ToString(args.Parameters[5].Evaluate(), CultureInfo.InvariantCulture);
        }

        public override object evaluate()
        {
            string outValue = "";
            // The direct path is taken only when there are no relations and the id text holds no
            // comma; a list of ids goes through the query path even without relations.
            if ((followrelations == null || followrelations == "") && !objectid.Contains(","))
            {
                outValue = context.getWebServiceClient().getAttributeAsString(objectid, attribute, options);
            }
            else
            {
                // First, recursively limit possible input ids only to objects that are in the hierarchy defined by followrelations
                string[] searchIds = null;
                if (followrelations != null && followrelations != "")
                {
                    var relationsList = followrelations.Split(INPUT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                    // Empty input ids are dropped, as on the path without relations.
                    var limitedIds = new HashSet<string>(objectid.Split(INPUT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries));

                    // Starts as the input id set, so if the relation list holds no names the final
                    // query uses the input ids.
                    var outputLevel = limitedIds;
                    foreach (string relation in relationsList)
                    {
                        // An empty set at the start of any relation step ends the evaluation with
                        // an empty string, and no further queries are made.
                        if (limitedIds.Count == 0)
                            return "";
                        outputLevel = new HashSet<string>();
                        string[] levelIds = new string[limitedIds.Count];
                        limitedIds.CopyTo(levelIds);

                        // From object with input id, query the related objects with the given relation.
                        ResultSet rs = context.getWebServiceClient().queryObjects(
                            "[" + string.Join(WEB_SERVICE_SEPARATOR[0], levelIds) + "]",
                            "",
                            this.sortby,
                            "related(relation=\""+ relation + "\")",
                            options
                        );

                        // Collect all found object ids from possible multiple related datasources
                        for (int i = 0; rs != null && rs.ChildElements != null && i < rs.ChildElements.Length; i++)
                        {
                            // Only the first value element of each related result object is read;
                            // it holds a comma-separated id list, and the HashSet drops ids that
                            // are reached more than once. Example: ids 1,2 related to 5,6 and 6,7
                            // give the next level 5,6,7.
                            if (rs.ChildElements[i].ChildElements != null && rs.ChildElements[i].ChildElements.Length > 0 && ((ValueElement)((ResultObject)rs.ChildElements[i]).ChildElements[0]).Value != "")
                            {
                                string[] outputIds = ((ValueElement)((ResultObject)rs.ChildElements[i]).ChildElements[0]).Value.Split(WEB_SERVICE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string id in outputIds)
                                {
                                    outputLevel.Add(id);
                                }
                            }
                        }

                        // Set the successor level ids as limited input ids in next round
                        limitedIds = outputLevel;
                    }
                    // The set is unordered, so the order of ids in the final query is not tied to
                    // the input order.
                    if (outputLevel.Count == 0)
                        return "";
                    searchIds = new string[outputLevel.Count];
                    outputLevel.CopyTo(searchIds);
                }
                else
                {
                    searchIds = objectid.Split(INPUT_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                }

                // Then target the original query to the (possible) limited wanted object ids and parse attributevalues
                ResultSet res = context.getWebServiceClient().queryObjects(
                    "[" + string.Join(WEB_SERVICE_SEPARATOR[0], searchIds) + "]",
                    "",
                    this.sortby,
                    attribute,
                    options
                );
                
                var values = new List<string>();
                for (int i = 0; res != null && res.ChildElements != null && i < res.ChildElements.Length; i++)
                {
                    // Again only the first value element is read; empty values are skipped, so
                    // they leave no doubled separator in the joined string.
                    if (res.ChildElements[i].ChildElements != null && res.ChildElements[i].ChildElements.Length > 0 && ((ValueElement)((ResultObject)res.ChildElements[i]).ChildElements[0]).Value != "")
                    {
                        string newstr = ((ValueElement)((ResultObject)res.ChildElements[i]).ChildElements[0]).Value;
                        if (newstr != null && newstr != "")
                            values.Add(newstr);
                    }
                }
                outValue = string.Join(separator, values);
            }
            
            // A null from the direct call is returned as an empty string.
            if (outValue == null) outValue = "";
            return outValue;
        }

    } // class getattribute
} // SELVANO.SELVANOSuite.NCalc
