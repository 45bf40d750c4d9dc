/*
 * Implements an expression function that reads one attribute of an XElement by name and returns
 * its value as a string. When the element has no such attribute, it returns the optional third
 * argument, or an empty string when that argument is absent or null. A null element throws.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Gets attribute from xml element
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    public class xmlattribute : CustomFunctionBase
    {
        public xmlattribute(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 2, new string[] { "xelement", "string", "string" })
        {
        }

        public override object evaluate()
        {
            XElement element = (XElement)parameters[0];
            if (element == null) throw new Exception("XML element was empty in \"XMLAttribute\" function");

            string attributeName = (string)parameters[1];
            
            string defaultValue = "";
            if(parameters.Length > 2 && parameters[2] != null) defaultValue = (string)parameters[2];

            // The string converts to an XName with no namespace unless it is written in
            // {namespace}name form.
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute == null)
                return defaultValue;
            else
                return attribute.Value;
        }
    }
}
