/*
 * Implements an expression function that asks the web service for one object's attribute and
 * flattens the reply into a DataSet with columns chosen by the caller. The three arguments are
 * evaluated once in the constructor and kept in fields. evaluate then runs the query and walks
 * result.ChildElements[0].ChildElements[0].ChildElements, treating each element there as one
 * output row. For each row, the element's own attributes and its child elements' attributes are
 * gathered into a lowercased name-to-value map, and each requested column takes the value stored
 * under its name, or null.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Globalization;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Search for sub attributes and return them as SELVANOSuiteAccelerator DataSet
/// Usage: SubAttributesAsDataSet(objectId, attribute, outputColumnNames)
///   Parameters:
///     - objectId: object id in QPreporter
///     - attribute: what attribute's subattributes will be returned
///     - outputColumnNames: column names that will be returned
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    public class subattributesasdataset : CustomFunctionBase
    {
        private string objectId;
        private string attribute;
        /// <summary>
        /// These output column names double as map keys. Because the keys are lowercased, a name
        /// containing capital letters never matches and its column stays null.
        /// </summary>
        private string[] columns;

        public subattributesasdataset(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 3, new string[] { "string", "string", "string[]" })
        {
            objectId = Convert.ToString(args.Parameters[0].Evaluate(), CultureInfo.InvariantCulture);
            attribute = Convert.ToString(args.Parameters[1].Evaluate(), CultureInfo.InvariantCulture);
            // The third argument must evaluate to a string array; anything else makes the cast
            // throw.
            columns = (string[])args.Parameters[2].Evaluate();
        }


        public override object evaluate()
        {
            // The object id is wrapped in square brackets, and besides the attribute argument,
            // only empty strings are passed.
            ResultSet result = context.getWebServiceClient().queryObjects("[" + objectId + "]", "", "", attribute, "");
            // If any level of the reply is null or empty, the loop below does not run and this
            // empty table with the requested columns is returned.
            DataSet dataSet = new DataSet(columns);
            
            // Fetch subattribute values
            if(result != null && result.ChildElements != null && result.ChildElements.Length > 0 &&
                result.ChildElements[0].ChildElements != null && result.ChildElements[0].ChildElements.Length > 0 &&
                result.ChildElements[0].ChildElements[0].ChildElements != null)
            for (int resultId = 0; resultId < result.ChildElements[0].ChildElements[0].ChildElements.Length; resultId++)
            {
                // The map is rebuilt for each row, so values never carry over between rows.
                // Dictionary.Add throws if two attributes lowercase to the same key.
                Dictionary<string, string> hashedData = new Dictionary<string, string>();

                // Hash own attributes to memory
                int attributeId = 0;
                while (result.ChildElements[0].ChildElements[0].ChildElements[resultId].Attributes != null && attributeId < result.ChildElements[0].ChildElements[0].ChildElements[resultId].Attributes.Length)
                {
                    string name = result.ChildElements[0].ChildElements[0].ChildElements[resultId].Attributes[attributeId].Name.ToLower();
                    // Values are lowercased as well as names, so output cells lose their original
                    // casing.
                    string value = result.ChildElements[0].ChildElements[0].ChildElements[resultId].Attributes[attributeId].Value.ToLower();
                    hashedData.Add(name, value);
                    attributeId++;
                }

                // Hash sub attributes
                if (result.ChildElements[0].ChildElements[0].ChildElements[resultId].ChildElements != null)
                {
                    attributeId = 0;
                    while (attributeId < result.ChildElements[0].ChildElements[0].ChildElements[resultId].ChildElements.Length)
                    {
                        int subAttributeId = 0;
                        while (result.ChildElements[0].ChildElements[0].ChildElements[resultId].ChildElements[attributeId].Attributes != null && subAttributeId < result.ChildElements[0].ChildElements[0].ChildElements[resultId].ChildElements[attributeId].Attributes.Length)
                        {
                            // A child attribute's key joins the child element name and the
                            // attribute name, both lowercased: a child Owner with an attribute
                            // Code gives owner_code.
                            string name = result.ChildElements[0].ChildElements[0].ChildElements[resultId].ChildElements[attributeId].Name.ToLower() + "_" + result.ChildElements[0].ChildElements[0].ChildElements[resultId].ChildElements[attributeId].Attributes[subAttributeId].Name.ToLower();
                            string value = result.ChildElements[0].ChildElements[0].ChildElements[resultId].ChildElements[attributeId].Attributes[subAttributeId].Value.ToLower();
                            hashedData.Add(name, value);
                            subAttributeId++;
                        }
                        attributeId++;
                    }
                }

                // Cells follow the order of the requested columns, not the order of attributes in
                // the reply.
                object[] row = new object[columns.Length];
                for (int outputColumnId = 0; outputColumnId < columns.Length; outputColumnId++)
                {
                    if (hashedData.ContainsKey(columns[outputColumnId]))
                    {
                        row[outputColumnId] = hashedData[columns[outputColumnId]];
                    } else
                    {
                        row[outputColumnId] = null;
                    }
                }
                dataSet.addRow(row);
            }
            return dataSet;
        }
    }
}
