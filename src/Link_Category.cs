/// <summary>
/// Category of a superstar link bonus; parsed by name from data.
/// </summary>
public enum Link_Category
{
    Undefined,
    EVENT,
}
