/*
 * Implements an expression function that parses an XML string into an XDocument while validating
 * it against an XSD supplied as a second string. Every schema or validation problem, warnings
 * included, is routed to ValidationEventHandler, which appends it to xmlValidationErrors. After
 * loading, any collected entry makes evaluate throw a single exception that lists them all. The
 * optional third argument is appended to error messages to say where the failure came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Loads XML Data from string with XML Schema (xsd)
/// 
/// Third parameter (optional) provides info where error happened if error occurs
/// </summary>
/// 
namespace SELVANO.SELVANOSuite.NCalc
{
    public class xmldocument : CustomFunctionBase
    {
        public static XNamespace CONFIGURATION_XML_NAMESPACE = "http://www.selvano.com/NCalcExpressionLanguage";

        /// <summary>
        /// Filled by ValidationEventHandler during schema reading and document loading, then
        /// checked once the document has loaded.
        /// </summary>
        private List<string> xmlValidationErrors = new List<string>();

        public xmldocument(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 2, new string[] { "string", "string", "string" })
        {
       
        }

        public override object evaluate()
        {
            string xmlData = (string)parameters[0];
            if (String.IsNullOrEmpty(xmlData)) throw new Exception("XML data was empty in \"XmlDocument\" function");

            string xmlSchema = (string)parameters[1];
            if (String.IsNullOrEmpty(xmlSchema)) throw new Exception("XML schema was empty in \"XmlDocument\" function");

            string helpInfo = null;
            if (parameters.Length > 2 && parameters[2] != null) helpInfo = (string)parameters[2];

            ValidationEventHandler schemaValidator = new ValidationEventHandler(ValidationEventHandler);

            XmlReader schemaReader = null;
            XmlReaderSettings xmlReaderSettings;
            XmlSchema schema;
            try
            {
                schemaReader = XmlReader.Create(new StringReader(xmlSchema));

                xmlReaderSettings = new XmlReaderSettings();
                // Problems in the schema text that are reported through the handler are collected
                // rather than thrown; a reader failure is wrapped together with the help text.
                schema = XmlSchema.Read(schemaReader, schemaValidator);
                xmlReaderSettings.Schemas.Add(schema);
            } catch (Exception ex)
            {
                throw new Exception("XML Schema reading failed in XmlDocument function. " + helpInfo, ex);
            }
            xmlReaderSettings.ValidationType = ValidationType.Schema;
            xmlReaderSettings.ValidationEventHandler += schemaValidator;
            xmlReaderSettings.CloseInput = true;

            // ReportValidationWarnings makes warnings reach the handler too, so a warning on its
            // own fails the call.
            xmlReaderSettings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema | System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation |
                       System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings | System.Xml.Schema.XmlSchemaValidationFlags.ProcessIdentityConstraints;

            XmlReader dataReader = XmlReader.Create(new StringReader(xmlData));

            XmlReader validatingReader = XmlReader.Create(dataReader, xmlReaderSettings);
            // Validation happens as Load reads. Malformed XML throws an XmlException from here
            // rather than the collected-error exception.
            XDocument document = XDocument.Load(validatingReader);

            // A null helpInfo concatenates as an empty string in the message.
            if(xmlValidationErrors.Count > 0)
            {
                throw new Exception("Errors validating xml data in \"XmlDocument\" function. " + helpInfo + " Following errors were encountered:\r\n- " + String.Join("\r\n- ", xmlValidationErrors.ToArray()));
            }

            return document;
        }

        /// <summary>
        /// Records the severity and message instead of throwing, so all problems in one document
        /// are reported together.
        /// </summary>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            xmlValidationErrors.Add(e.Severity + " " + e.Message);
        }
    }
}
