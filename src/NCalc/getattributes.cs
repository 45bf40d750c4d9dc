using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Gets the given attributes of an intelliobject returing them to string array
    /// </summary>
    public class getattributes : CustomFunctionBase
    {

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public getattributes(FunctionArgs args, IContextManager context)
            : base(args, context, 2, "string", "string", "string")
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Evaluates the expression of this function
        /// </summary>
        /// <returns>the return data</returns>
        public override object evaluate()
        {
            // An empty value is passed when the optional third parameter is missing.
            string silent = "";
            if(parameters.Length > 2) silent = (string)parameters[2];
            // Parameter 0 is wrapped in brackets to form the object reference. Parameter 1 is the
            // list of attributes to return.
            ResultSet returnData = context.getWebServiceClient().queryObjects("[" + (string)parameters[0] + "]", "", "", (string)parameters[1], silent);
            List<string> returnArray = new List<string>();
            // No result or no objects gives an empty array, not an error.
            if (returnData != null && returnData.ChildElements != null && returnData.ChildElements.Length > 0) {
                // Only one object is allowed, since the values are returned as a single flat
                // array.
                if (returnData.ChildElements.Length > 1) throw new Exception("Multiple objects were returned in \"getattributes\"");
                for (int i = 0; i < returnData.ChildElements[0].ChildElements.Length; i++)
                {
                    // Values are returned in the order the service returned them, which is not
                    // necessarily the requested order.
                    returnArray.Add(((ValueElement)((ResultObject)returnData.ChildElements[0]).ChildElements[i]).Value);
                }
            }
            return returnArray.ToArray();
        }
        #endregion
    }
}
