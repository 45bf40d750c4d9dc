namespace NCalc.Domain
{
    /// <summary>
    /// Unary expression type
    /// </summary>
    public enum UnaryExpressionType
    {
        /// <summary>
        /// The numbering follows the declaration order, so new members belong at the end.
        /// </summary>
        Not,
        Negate,
        BitwiseNot
    }
}
