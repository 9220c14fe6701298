/*
 * Shows one trainer choice as a UI tile: Populate takes a TrainerTileData, fills the buff tooltip
 * and status labels, and creates the embedded wrestler tile once. It then calls UpdateTileColor
 * and UpdateButton, so tint, overlays and clickability follow the trainer's state. The state enum
 * drives every visual decision. Loot and NotAvailable are handled as a pair that hides all status
 * markers and dims the title. The data is kept in a field that both update methods read, so
 * Populate must run before either is called on its own, and clicks are passed back to that data
 * through OnClickTile.
 */
using System.Text;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class TrainerTileController : MonoBehaviour
{
    [Header("Trainer Tile")]
    [SerializeField] GameObject WrestlerTilePrefab;
    [SerializeField] GameObject WrestlerTileRoot;
    [SerializeField] TMPro.LORNETIATextMeshProUGUI tSSName; // wrestler name
    [SerializeField] TMPro.LORNETIATextMeshProUGUI tSSTitle; // wrestler title with element icon
    [SerializeField] TMPro.LORNETIATextMeshProUGUI tBuff;    // tooltip
    [SerializeField] GameObject AvailableObject;
    [SerializeField] GameObject TrainingObject;
    [SerializeField] GameObject InactiveOverlayObject;
    [SerializeField] GameObject GetInLootOverlayObject;
    [SerializeField] GameObject NoBuffObject;
    [SerializeField] GameObject NoEffectObject;
    [SerializeField] Button btnTile;
    [SerializeField] UIButtonScale uiscaleTile;
    [SerializeField] Image[] Images;
    [SerializeField] Color colCurrent;
    [SerializeField] Color colAvailableMax;
    [SerializeField] Color colAvailableMin;
    [SerializeField] Color colNoBuffEffect;
    [SerializeField] Color colInTraining;
    [SerializeField] Color colGrayout;

    /// <summary>
    /// Created on the first Populate that finds it empty and then reused, so repeat calls
    /// repopulate the same child instead of adding new ones.
    /// </summary>
    WrestlerTileScript mTile;
    TrainerTileData TrainerData;

    public TrainerTileData GetTrainerData { get { return this.TrainerData; } }
    public GameObject GetButtonObject { get { return this.btnTile.gameObject; } }

    public void Populate(TrainerTileData data, Material _mat)
    {
        this.TrainerData = data;
        if (this.TrainerData != null)
        {
            var sb = new StringBuilder();
            // The tooltip shows at most the first two buff descriptions, joined by a newline; an
            // empty list leaves it blank and entries past the second are ignored.
            if (this.TrainerData.list.Count > 0)
            {
                sb.Append(this.TrainerData.list[0].Desc);
            }
            if (this.TrainerData.list.Count > 1)
            {
                sb.Append("\n");
                sb.Append(this.TrainerData.list[1].Desc);
            }
            tBuff.text = sb.ToString();

            // Loot and NotAvailable tiles show none of the four status markers.
            if (this.TrainerData.state == global::TrainerData.TrainerState.Loot || this.TrainerData.state == global::TrainerData.TrainerState.NotAvailable)
            {
                AvailableObject.SetActive(false);
                TrainingObject.SetActive(false);
                NoBuffObject.SetActive(false);
                NoEffectObject.SetActive(false);
            }
            else
            {
                // Clearing all four first means a reused tile keeps only the marker picked below,
                // whatever state it showed before.
                AvailableObject.SetActive(false);
                TrainingObject.SetActive(false);
                NoBuffObject.SetActive(false);
                NoEffectObject.SetActive(false);

                switch (this.TrainerData.state)
                {
                    case global::TrainerData.TrainerState.Available:
                        AvailableObject.SetActive(true);
                        break;
                    case global::TrainerData.TrainerState.Current:
                    case global::TrainerData.TrainerState.InTrain:
                    case global::TrainerData.TrainerState.SetInAnotherSlot:
                        TrainingObject.SetActive(true);
                        tSSName.text = LORNETIALocalization.Get("!!TRAINER_IN_TRAIN");
                        // The localized text holds an <ss_name> placeholder that is replaced with
                        // the target wrestler's localized name.
                        tSSName.text = tSSName.text.Replace("<ss_name>", LORNETIALocalization.Get(this.TrainerData.target_ss.Form.Name));
                        tSSTitle.text = LORNETIALocalization.Get(this.TrainerData.target_ss.Form.Title);
                        // The title takes the text colour of the first innate card's gem;
                        // UpdateTileColor later changes only its alpha.
                        tSSTitle.color = this.TrainerData.target_ss.Form.InnateCards[0].GetGemColorForText();
                        break;
                    case global::TrainerData.TrainerState.Set:
                        TrainingObject.SetActive(true);
                        tSSName.text = LORNETIALocalization.Get("!!TRAINER_SET");
                        tSSTitle.text = string.Empty;
                        break;
                    case global::TrainerData.TrainerState.NoBuff:
                        NoBuffObject.SetActive(true);
                        break;
                    case global::TrainerData.TrainerState.NoEffect:
                        NoEffectObject.SetActive(true);
                        break;
                }
            }

            GameObject tile = null;
            if (mTile == null && WrestlerTileRoot != null)
            {
                tile = WrestlerTileRoot.InstantiateAsChild(WrestlerTilePrefab);
                if (tile != null) mTile = tile.GetComponent<WrestlerTileScript>();
            }

            if (mTile != null)
            {
                // Locked tiles put the wrestler tile in loot mode when a LootID exists and in
                // plain preview mode when it is null or empty; the ID is passed on either way.
                if(this.TrainerData.state == global::TrainerData.TrainerState.Loot || 
                    this.TrainerData.state == global::TrainerData.TrainerState.NotAvailable)
                {
                    if(string.IsNullOrEmpty( this.TrainerData.LootID))
                        mTile.TileMode = WrestlerTileMode.TrainerPreview;
                    else
                        mTile.TileMode = WrestlerTileMode.GetInLoot;

                    mTile.GachaIDToJump = this.TrainerData.LootID;
                }
                else
                {
                    mTile.TileMode = WrestlerTileMode.TrainerSelect;
                }

                mTile.Populate(this.TrainerData.wrestler, false);
                // The material passed to Populate sets the portrait's saturation.
                mTile.SetWrestlerPortraitSaturation(_mat);
            }
        }
        // These run after the data is stored so that tint and button match the new state.
        UpdateTileColor();
        UpdateButton();
    }

    public void UpdateTileColor()
    {
        // Each image gets the same tint; the overlay objects are set once per image, so with an
        // empty Images array they are left untouched.
        foreach (var img in Images)
        {
            switch (this.TrainerData.state)
            {
                // NoBuff sets only the inactive overlay and leaves the loot overlay as it was.
                case global::TrainerData.TrainerState.NoBuff:
                    img.color = colGrayout;
                    InactiveOverlayObject.SetActive(true);
                    break;

                case global::TrainerData.TrainerState.Loot:
                    img.color = colGrayout;
                    InactiveOverlayObject.SetActive(false);
                    GetInLootOverlayObject.SetActive(true);
                    break;

                case global::TrainerData.TrainerState.NotAvailable:
                    img.color = colGrayout;
                    InactiveOverlayObject.SetActive(true);
                    GetInLootOverlayObject.SetActive(false);
                    break;

                case global::TrainerData.TrainerState.Available:
                    InactiveOverlayObject.SetActive(false);
                    GetInLootOverlayObject.SetActive(false);
                    // Color.Lerp clamps fEffectiveness to 0..1, so 0 gives colAvailableMin, 1
                    // gives colAvailableMax and 0.5 the midpoint.
                    Color tileColor = Color.Lerp(colAvailableMin, colAvailableMax, this.TrainerData.fEffectiveness);
                    img.color = tileColor;
                    break;

                case global::TrainerData.TrainerState.Current:
                    img.color = colCurrent;
                    InactiveOverlayObject.SetActive(false);
                    GetInLootOverlayObject.SetActive(false);
                    break;

                case global::TrainerData.TrainerState.SetInAnotherSlot:
                    img.color = colInTraining;
                    InactiveOverlayObject.SetActive(true);
                    GetInLootOverlayObject.SetActive(false);
                    break;

                case global::TrainerData.TrainerState.NoEffect:
                    img.color = colNoBuffEffect;
                    InactiveOverlayObject.SetActive(false);
                    GetInLootOverlayObject.SetActive(false);
                    break;

                case global::TrainerData.TrainerState.InTrain:
                    img.color = colInTraining;
                    InactiveOverlayObject.SetActive(false);
                    GetInLootOverlayObject.SetActive(false);
                    break;

                // Set, which has no case of its own, falls back to the in-training colour here.
                default:
                    img.color = colInTraining;
                    InactiveOverlayObject.SetActive(false);
                    GetInLootOverlayObject.SetActive(false);
                    break;
            }
        }

        {
            // Keeps the title's current RGB, including the gem colour from Populate, and only dims
            // it to 60% opacity for Loot and NotAvailable.
            Color tileColor = tSSTitle.color;
            if (this.TrainerData.state == global::TrainerData.TrainerState.Loot ||
                    this.TrainerData.state == global::TrainerData.TrainerState.NotAvailable)
            {
                tileColor.a = 0.6f;
            }
            else
            {
                tileColor.a = 1f;
            }
            tSSTitle.color = tileColor;
        }
        

    }

    public void UpdateButton()
    {
        // Only NoBuff disables the tile; every other state, Loot and NotAvailable included, stays
        // clickable.
        bool isIneractable = true;
        switch (this.TrainerData.state)
        {
            case global::TrainerData.TrainerState.NoBuff:
                isIneractable = false;
                break;
        }

        UpdateButtonInteraction(isIneractable);
    }
    private void UpdateButtonInteraction(bool _tf)
    {
        if (btnTile != null)
        {
            btnTile.interactable = _tf;
        }

        if (uiscaleTile != null)
        {
            // The scale effect is turned off by deactivating its object, so a disabled tile shows
            // no press feedback.
            uiscaleTile.gameObject.SetActive(_tf);
        }

    }


    public void OnClickTile()
    {
        // Forwards the click to the stored data; with no data the click does nothing.
        if (this.TrainerData != null)
        {
            this.TrainerData.OnClick();
        }
    }
}
