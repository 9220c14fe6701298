/// <summary>
/// A named remote variable of a segmentation provider with a local default. GetValue asks the
/// provider and falls back to the default while the provider has no value.
/// </summary>
public abstract class LORNETIASegmentationVariable
{
    public string Name { get; private set; }
    public string DefaultValue { get; private set; }

    protected LORNETIASegmentationVariable(string name, string defaultValue)
    {
        Name = name;
        DefaultValue = defaultValue;
    }

    /// <summary>
    /// Current value: the provider's value, or the default when the provider gives null.
    /// </summary>
    public string GetValue()
    {
        string value = GetValueFromProvider();
        return value ?? DefaultValue;
    }

    /// <summary>
    /// Reads the variable from the provider's SDK.
    /// </summary>
    protected abstract string GetValueFromProvider();
}
