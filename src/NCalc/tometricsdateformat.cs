using System;
using SELVANO.SELVANOSuite.AcceleratorTools;

namespace SELVANO.SELVANOSuite.NCalc
{
  /// <summary>
  /// Custom user-defined function implementation.
  ///
  /// Usage: ToMetricsDateFormat(*DateTime_value)
  /// </summary>
  public class tometricsdateformat : CustomFunctionBase
  {
    public tometricsdateformat(global::NCalc.FunctionArgs args, IContextManager context)
      : base(args, context, 1, new string[] { "datetime" })
    {
    } // Constructor

    /// <summary>
    /// Evaluates this instance.
    /// </summary>
    /// <returns>Number of days since 1899-12-30</returns>
    public override object evaluate()
    {
		DateTime dt = (DateTime)parameters[0];
		// The result is fractional days since this base date, so the time of day is kept; for
		// example 1900-01-01 12:00 gives 2.5.
		DateTime zeroDate =new DateTime(1899,12,30);
		
		long elapsedTicks = dt.Ticks - zeroDate.Ticks;
		TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
		return elapsedSpan.TotalDays;
    } // evaluate()

  } // class tometricsdateformat
} // SELVANO.SELVANOSuite.NCalc
