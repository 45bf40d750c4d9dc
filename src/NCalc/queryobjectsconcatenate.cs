/*
 * Runs a web-service object query and joins one string per returned object with a delimiter. When
 * the selection is "id" in any letter case, each object's id is used. Otherwise the value of each
 * object's first child element is used, and objects without children are skipped. A null result
 * yields an empty string.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Collections.Generic;
using System.Linq;
using SELVANOWebService = SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class queryobjectsconcatenate : CustomFunctionBase
    {
        public queryobjectsconcatenate(FunctionArgs args, IContextManager context)
            : base(args, context, 6, new string[] { "String", "String", "String", "String", "String", "String" })
        { }

        public override object evaluate()
        {
            string query = (string)parameters[0];
            string parent = (string)parameters[1];
            string direction = (string)parameters[2];
            string select = (string)parameters[3];
            // The order argument falls back to an empty string when it is absent or null.
            string order = parameters.Length > 4 && parameters[4] != null ? (string)parameters[4] : "";
            string delimiter = (string)parameters[5];
            SELVANOWebService.ResultSet resultSet = context.getWebServiceClient().queryObjects(query, parent, direction, select, order);
            List<string> ret = new List<string>();
            // The null checks sit in the loop condition, so a null result set or child list simply
            // ends the loop without an error.
            for (int i = 0; resultSet != null && resultSet.ChildElements != null && i < resultSet.ChildElements.Length; i++)
            {
                if (select.ToLower() == "id")
                {
                    ret.Add(((SELVANOWebService.ResultObject)resultSet.ChildElements[i]).Id);
                }
                else if (resultSet.ChildElements[i].ChildElements != null && resultSet.ChildElements[i].ChildElements.Length > 0)
                {
                    ret.Add(((SELVANOWebService.ValueElement)((SELVANOWebService.ResultObject)resultSet.ChildElements[i]).ChildElements[0]).Value);
                }
            }
            return string.Join(delimiter, ret.ToArray());
        }
    }
}
