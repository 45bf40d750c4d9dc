namespace NCalc
{
    /// <summary>
    /// Represents a method that handles the Evaluating event of a Expression object.
    /// </summary>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="args">The arguments passed to the event.</param>
    public delegate void EvaluateParameterHandler(string name, ParameterArgs args);
}
