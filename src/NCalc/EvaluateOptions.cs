namespace NCalc
{
    using System;
    
    
    /// <summary>
    /// Represents the evaluate options.
    /// </summary>
    [Flags]
    public enum EvaluateOptions
    {
        /// <summary>
        /// No option.
        /// </summary>
        None = 1,
        /// <summary>
        /// Ignore case for string comparisons.
        /// </summary>
        IgnoreCase = 2,
        /// <summary>
        /// Do not use Cache.
        /// </summary>
        NoCache = 4,
        /// <summary>
        /// Check if parameters are enumerable.
        /// </summary>
        IterateParameters = 8,
        /// <summary>
        /// Round away from zero.
        /// </summary>
        RoundAwayFromZero = 16,
    }
}
