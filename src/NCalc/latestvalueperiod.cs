/*
 * Queries the web service for one object's values in a named series and returns the first
 * attribute value of the last value entry that carries more than one attribute, or an empty string
 * if none qualifies. The object id is wrapped in brackets as the query, and the series name is
 * quoted inside a values(...) selection.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class latestvalueperiod : CustomFunctionBase
    {
        public latestvalueperiod(FunctionArgs args, IContextManager context)
            : base(args, context, 2, new string[] { "String", "String" })
        { }

        public override object evaluate()
        {
            string id = (string)parameters[0];
            string series = (string)parameters[1];
            ResultSet resultSet = context.getWebServiceClient().queryObjects(@"[" + id + @"]", "", "", @"values(series=""" + series + @""")", "");
            // The result must nest at least four levels deep, from the result set down to the
            // value entries. Each level is checked for null and, where indexed, for being
            // non-empty before it is entered.
            if (resultSet != null && resultSet.ChildElements != null && resultSet.ChildElements.Length > 0 && resultSet.ChildElements[0].ChildElements != null && resultSet.ChildElements[0].ChildElements.Length > 0 && resultSet.ChildElements[0].ChildElements[0].ChildElements != null && resultSet.ChildElements[0].ChildElements[0].ChildElements.Length > 0 && resultSet.ChildElements[0].ChildElements[0].ChildElements[0].ChildElements != null)
            {
                // The scan runs from the last entry backward, so the qualifying entry with the
                // highest index is returned.
                for (int i = resultSet.ChildElements[0].ChildElements[0].ChildElements[0].ChildElements.Length - 1; i > -1; i--)
                {
                    // Entries with no attributes or only one attribute are skipped.
                    if (resultSet.ChildElements[0].ChildElements[0].ChildElements[0].ChildElements[i].Attributes != null && resultSet.ChildElements[0].ChildElements[0].ChildElements[0].ChildElements[i].Attributes.Length > 1)
                    {
                        return resultSet.ChildElements[0].ChildElements[0].ChildElements[0].ChildElements[i].Attributes[0].Value;
                    }
                }
            }
            return "";
        }
    }
}
