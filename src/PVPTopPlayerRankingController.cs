/*
 * Singleton holding show and hide tweens, a tile prefab and a vertical layout grid for a
 * top-player ranking panel.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class PVPTopPlayerRankingController : Singleton<PVPTopPlayerRankingController>
{
	public UITweenController ShowTween;

	public UITweenController HideTween;

	public GameObject TilePrefab;

	public VerticalLayoutGroup TileGrid;

	public void Populate()
	{
	}
}
