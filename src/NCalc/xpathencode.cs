using System;
using System.Web;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Encodes data to allow it be used in XPath query
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Turns text into an XPath string literal. With no quotes the text is wrapped in single
    /// quotes, and otherwise a concat() call is built.
    /// </summary>
    public class xpathencode : CustomFunctionBase
    {
        public xpathencode(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 1, new string[] { "string" })
        {
        }


        public override object evaluate()
        {
            string s = (string)parameters[0];

            if (s == null)
                return s;
            
            // Based on http://www.devarticles.com/c/a/XML/QuickTip-Remediating-Problem-Characters-in-XPath-Expressions/
            string result = String.Empty;

            //Were there any quotes found?
            char[] quotes = { '\'', '"' };
            int positionOfFirstQuote = s.IndexOfAny(quotes);
            if (positionOfFirstQuote == -1)
            {
                result = "'" + s + "'";
                //No quotes were found, so just return the string encased within single quotes
            }
            else
            {

                // For example, ab'c becomes concat('ab', "'", 'c'). Each quote character gets its
                // own literal, quoted with the other kind of quote.
                result = "concat(";
                while (positionOfFirstQuote != -1)
                {

                    // process the beginning of the string until quote
                    string fragment = s.Substring(0, positionOfFirstQuote);
                    result += "'" + fragment + "', ";

                    //Add a concatenation for the discovered quote character
                    if (s.Substring(positionOfFirstQuote, 1) == "'")
                    {
                        result += "\"'\", ";
                    }
                    else
                    {
                        result += "'\"', ";
                    }

                    //Now strip this character and remove the string up to the single quote
                    s = s.Substring(positionOfFirstQuote + 1, s.Length - positionOfFirstQuote - 1);

                    //See if there is another single quote
                    positionOfFirstQuote = s.IndexOfAny(quotes);
                }

                //Add the rest of the string and drop off the hanging comma
                result += "'" + s + "')";
            }

            return result;
        }
    }
}
