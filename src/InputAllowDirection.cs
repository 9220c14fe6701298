/// <summary>
/// Which vertical drag direction the map cylinder accepts.
/// </summary>
public enum InputAllowDirection
{
    both,
    y_plus,
    y_minus
}
