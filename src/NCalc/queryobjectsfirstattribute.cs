/*
 * Runs a web-service object query and returns one string from the first result object. That string
 * is its id when the selection is "id" in any letter case, otherwise the value of its first child
 * element. When nothing qualifies, an empty string is returned.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANOWebService = SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class queryobjectsfirstattribute : CustomFunctionBase
    {
        public queryobjectsfirstattribute(FunctionArgs args, IContextManager context) : base(args, context, 4, new string[] { "String", "String", "String", "String", "String" })
        { }

        public override object evaluate()
        {
            string query = (string)parameters[0];
            string parent = (string)parameters[1];
            string direction = (string)parameters[2];
            string select = (string)parameters[3];
            // The order argument is used only if present and non-null; otherwise an empty string
            // is passed.
            string order = parameters.Length > 4 && parameters[4] != null ? (string)parameters[4] : "";
            SELVANOWebService.ResultSet resultSet = context.getWebServiceClient().queryObjects(query, parent, direction, select, order);
            if (resultSet != null && resultSet.ChildElements != null && resultSet.ChildElements.Length > 0 && select.ToLower() == "id")
            {
                return ((SELVANOWebService.ResultObject)resultSet.ChildElements[0]).Id;
            }
            else if (resultSet != null && resultSet.ChildElements != null && resultSet.ChildElements.Length > 0 &&
                resultSet.ChildElements[0].ChildElements != null && resultSet.ChildElements[0].ChildElements.Length > 0 && (((SELVANOWebService.ValueElement)resultSet.ChildElements[0].ChildElements[0]).Value != null))
            {
                // This branch is reached only for non-id selections whose first object has a child
                // value that is not null; a null value falls through to the empty string.
                return ((SELVANOWebService.ValueElement)resultSet.ChildElements[0].ChildElements[0]).Value;
            }
            else
            {
                return "";
            }
        }
    }
}
