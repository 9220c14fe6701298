/*
 * A sort option button that swaps its background for the selected look. It forwards clicks, with
 * its ButtonIndex, and audio requests to optional callbacks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SortTypeTileScript : MonoBehaviour 
{
	public delegate void OnClickDelegate( int _index );
	public delegate void OnClickAudio();

	public LORNETIATextMeshProUGUI SortName;
	public GameObject DefaultBG;
	public GameObject SelectedBG;
	public OnClickDelegate OnClickCallback = null;
	public OnClickAudio OnClickAudioCallback = null;
	/// <summary>
	/// Passed unchanged to OnClickCallback, so the listener can tell which sort was chosen.
	/// </summary>
	public int ButtonIndex = -1;

	private void Start () 
	{
		
	}
	
	public void SetSelected( bool selected) 
	{
		DefaultBG.SetActive( !selected );
		SelectedBG.SetActive( selected );
	}

	public void OnClick() 
	{
		if(OnClickCallback != null)
		{
			OnClickCallback( ButtonIndex );
		}
	}

	public void OnPlayAudio()
	{
		if ( OnClickAudioCallback != null )
		{
			OnClickAudioCallback();
		}
	}
}
