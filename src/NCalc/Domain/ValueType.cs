/*
 * Names five value kinds: integer, string, date-time, float and boolean.
 */
namespace NCalc.Domain
{
    public enum ValueType
    {
        Integer,
        String,
        DateTime,
        Float,
        Boolean
    }
}
