/*
 * Applies a uniform scale to named child bones every frame. BoneList rows pair a bone name with a
 * scale value.
 */
using UnityEngine;

[System.Serializable]
public class BoneList
{
    public string BoneName;
    public float Value;
}


public class BoneScaleController : MonoBehaviour {

    public BoneList[] BoneList;
    Transform[] BoneListArray;

	// Use this for initialization
	void Start ()
    {
        // BoneListArray is index-aligned with BoneList, and each bone is looked up by name once,
        // here.
        BoneListArray = new Transform[BoneList.Length];

        for (int i = 0; i < BoneList.Length; i++)
        {
            string bone_name = BoneList[i].BoneName;
            BoneListArray[i] = gameObject.FindInChildren(bone_name).transform;
        }
	}
	
	// Update is called once per frame
	void LateUpdate ()
    {
        for (int i = 0; i < BoneList.Length; i++)
        {
            float bone_scale_value = BoneList[i].Value;
            BoneListArray[i].localScale = new Vector3(bone_scale_value, bone_scale_value, bone_scale_value);
        }
	
	}
}
