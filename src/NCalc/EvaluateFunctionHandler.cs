namespace NCalc
{
    /// <summary>
    /// Represents a function that evaluates function calls.
    /// </summary>
    /// <param name="name">The name of the function.</param>
    /// <param name="args">The arguments of the function.</param>
    public delegate void EvaluateFunctionHandler(string name, FunctionArgs args);
}
