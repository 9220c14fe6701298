/// <summary>
/// Links a MenuType to its Button and reports whether that button is active in the hierarchy.
/// </summary>
public class MenuButtonObject : UnityEngine.MonoBehaviour
{
	public MenuType Type;

	public UnityEngine.UI.Button ButtonObject;

	public bool IsObjectActive()
	{
		return this.ButtonObject.gameObject != null && this.ButtonObject.gameObject.activeInHierarchy;
	}
}
