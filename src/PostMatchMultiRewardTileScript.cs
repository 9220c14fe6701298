using UnityEngine;
using TMPro;


public class PostMatchMultiRewardTileScript : MonoBehaviour
{
    [SerializeField] public TMPro.LORNETIATextMeshProUGUI   val_RewardName;
    [SerializeField] public GameObject          itemAttachPoint;
    [SerializeField] public UITweenController  ShowTween;
    [SerializeField] public UITweenController  HideTween;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    public void Populate( RewardEntry reward )
    {
        // The item tile is made under the attach point with its number below the icon.
        var itemTile  = ItemTileScript.CreateItemTile(itemAttachPoint.transform);
        itemTile.Populate(reward, ItemNumberOrientation.Below);
        val_RewardName.text = reward.DisplayName;
    }


}   //  End of PostMatchRewardTileScript Class
