/*
 * Prefab component through which the list reaches each sidebar link button.
 */
using UnityEngine;

public class SidebarLinkButtonScript : MonoBehaviour
{
	public SidebarLinkButton SidebarLinkBtn;

	public void OnClickBtn()
	{
	}
}
