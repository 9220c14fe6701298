/// <summary>
/// Screen that can be populated from screen information
/// </summary>
public interface UIToolTipScreen
{
	/// <summary>
	/// Fills the screen from a UIScreen.ScreenInfo, a type nested in UIScreen.
	/// </summary>
	void Populate(UIScreen.ScreenInfo info);
}
