    /*
     * Lists binary operators an expression node can carry: logical, comparison, arithmetic,
     * bitwise and shift operators, ending with Unknown.
     */
    using System.Runtime.CompilerServices;

    namespace NCalc.Domain
{
    /// <summary>
    /// Binary expression types
    /// </summary>
    public enum BinaryExpressionType
    {
        And,
        Or,

        NotEqual,
        LesserOrEqual,
        GreaterOrEqual,
        Lesser,
        Greater,
        Equal,
        Minus,
        Plus,
        Modulo,
        Div,
        Times,

        BitwiseOr,
        BitwiseAnd,
        BitwiseXOr,
        LeftShift,
        RightShift,

        Unknown
    }
}
