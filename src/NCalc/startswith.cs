using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc 
{
	/// <summary>
	/// Custom user-defined function implementation.
	/// Checks whether the string startswith another string
	/// Usage: StartsWith(Text, Start)
	/// </summary>
	public class startswith : CustomFunctionBase
	{
		public startswith( global::NCalc.FunctionArgs args, IContextManager context )
			: base( args, context, 2, new string[] { "string", "string" } )
		{
		} // Constructor

    public override object evaluate()
    {
      string text = (string)parameters[0];
      // A null text or null prefix gives false instead of throwing; an empty prefix gives true.
      if (text == null)
        return false;
      string start = (string)parameters[1];
      if (start == null)
        return false;

      // string.StartsWith(string) uses the current culture, so the result can depend on the
      // culture settings.
      return text.StartsWith(start);
    } // evaluate()

	} // class startswith
} // SELVANO.SELVANOSuite.NCalc
