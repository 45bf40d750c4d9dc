/// <summary>
/// Log levels ordered from none to verbose. This client logs its calls at verbose.
/// </summary>
public enum LogLevel
{
    none, error, information, verbose
}
