using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the portrait textures, tutorial cameras and actor spawn point for a tutorial actor group.
/// </summary>
public class TutorialActorGroupScript : MonoBehaviour {

    [SerializeField]
    public RawImage[] CharacterTextures;
    public GameObject[] TutorialCameras;
    public GameObject ActorSpawnPoint;
    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
