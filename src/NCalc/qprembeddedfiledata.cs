/*
 * Fetches an object attribute's binary content through the web service client's getBinaryData,
 * passing the object id, the attribute and the options. An empty id or attribute, a null result or
 * null content gives an empty byte array, so callers never receive null. The three arguments are
 * evaluated and converted with the invariant culture in the constructor.
 */
using System;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;
using System.Globalization;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns embedded file data from SELVANO ProcessAnalyzer
    /// </summary>
    public class qprembeddedfiledata : CustomFunctionBase
    {
        private String objectId;
        private String attribute;
        private String options;
        
        public qprembeddedfiledata(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 3, new string[] { "string", "string", "string" })
        {
            objectId = Convert.ToString(args.Parameters[0].Evaluate(), CultureInfo.InvariantCulture);
            attribute = Convert.ToString(args.Parameters[1].Evaluate(), CultureInfo.InvariantCulture);
            options = Convert.ToString(args.Parameters[2].Evaluate(), CultureInfo.InvariantCulture);
        }

        public override object evaluate()
        {
            // No request is made unless both the object id and the attribute are non-empty.
            if (objectId == null || objectId == "" || attribute == null || attribute == "")
            {
                return new Byte[] {};
            }

            AcceleratorTools.SELVANOWebService.BinaryData data = context.getWebServiceClient().getBinaryData(objectId, attribute, options);
            
            if (data == null || data.Content == null)
            {
                return new Byte[] {};
            }

            return data.Content;
        }
    }
}
