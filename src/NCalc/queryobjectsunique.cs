/*
 * Runs a web-service object query and joins the distinct strings it yields with a delimiter. Ids
 * are collected when the selection is "id" in any letter case. Otherwise the first child value of
 * each object is collected, skipping objects without children. Duplicates are removed before
 * joining, and a null result yields an empty string.
 */
using System;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Collections.Generic;
using System.Linq;
using SELVANOWebService = SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    public class queryobjectsunique : CustomFunctionBase
    {
        public queryobjectsunique(FunctionArgs args, IContextManager context)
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
            List<string> list = new List<string>();
            for (int i = 0; resultSet != null && resultSet.ChildElements != null && i < resultSet.ChildElements.Length; i++)
            {
                if (select.ToLower() == "id")
                {
                    list.Add(((SELVANOWebService.ResultObject)resultSet.ChildElements[i]).Id);
                }
                else if (resultSet.ChildElements[i].ChildElements != null && resultSet.ChildElements[i].ChildElements.Length > 0)
                {
                    list.Add(((SELVANOWebService.ValueElement)((SELVANOWebService.ResultObject)resultSet.ChildElements[i]).ChildElements[0]).Value);
                }
            }
            List<string> ret = new List<string>();
            // Distinct uses ordinary string equality, so values that differ only in letter case
            // both remain.
            foreach (string val in list.Distinct())
            {
                ret.Add(val);
            }
            return string.Join(delimiter, ret.ToArray());
        }
    }
}
