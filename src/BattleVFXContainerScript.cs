using UnityEngine;
/// <summary>
/// Temporary script to support VFX until transition over to "Effect" system
/// </summary>
public class BattleVFXContainerScript : MonoBehaviour
{
    /// <summary>
    /// These hold prefab references only. Most effects have high- and low-resolution variants; gem
    /// match has only low.
    /// </summary>
    public GameObject GemMatch_LowRezPrefab;
    public GameObject Blast_HiRezPrefab;
    public GameObject Blast_LowRezPrefab;
    public GameObject GemAdd_HiRezPrefab;
    public GameObject GemAdd_LowRezPrefab;
    public GameObject GemFly_HiRezPrefab;
    public GameObject GemFly_LowRezPrefab;

	void Start () {
	
	}
	
	void Update () {
	
	}
}
