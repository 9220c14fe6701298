/*
 * Plays the reveal screen for a wrestler recruited from a poster. Populate fills the name, title,
 * class, style, talent and colours, then starts a coroutine that plays show tweens with configured
 * delays and spawns one rarity star per rarity level. OnClickAdvance stops that sequence, plays
 * the hide tweens and dismisses the recruit sequence controller obtained from the scene loader. It
 * also destroys the spawned stars and restores music volume in the front end. Start ties the back
 * button to the show and hide tweens, so back acts as advance only while the screen is shown.
 */
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WrestlerRecruitDisplayController : Singleton<WrestlerRecruitDisplayController>
{
    public UITweenController ShowTween;
    public UITweenController HideTween;
    public UITweenController[] ShowTweens;
    public UITweenController BurstAfterRecruitTween;
    public UITweenController[] HideTweens;

    public LORNETIATextMeshProUGUI WrestlerTitle;
    public LORNETIATextMeshProUGUI WrestlerName;
    public LORNETIATextMeshProUGUI WrestlerTalent;
    public LORNETIATextMeshProUGUI WrestlerClassName;
    public LORNETIATextMeshProUGUI WrestlerStyleName;
    public Image WrestlerClass;

    [SerializeField]
    private Transform mRarityStarRoot;

    public AudioClip RarityStarSound;
    public GameObject RarityStarPrefab;
    public GameObject ChildRoot;

    private PosterData mPoster;
    private Coroutine mRecruitTweenSequence;

    public float[] DelayBetweenTweens;

    /// <summary>
    /// Spawned stars are cleared only in OnClickAdvance. If the sequence runs twice without it, new
    /// stars are appended, and only the first starCount in the list are shown.
    /// </summary>
    List<GameObject> mStarObjects = new List<GameObject>();
    public void Populate(PosterData _poster)
    {
        mPoster = _poster;
        WrestlerName.text = mPoster.WrestlerToRecruit.Name;
        WrestlerTitle.text = mPoster.WrestlerToRecruit.Title;

        foreach (EraAndStableData dataCheck in mPoster.WrestlerToRecruit.Stables)
        {
            EraAndStableData stableOrEra = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(dataCheck.ID);
            
            // Only a stable whose ID starts with "Color" and has data sets the class icon, loading
            // it remotely if the local resource is missing; the first match ends the search.
            if(stableOrEra != null && System.Text.RegularExpressions.Regex.IsMatch(dataCheck.ID, @"^Color"))
            {
                WrestlerClass.sprite = LORNETIAResourceManager.Instance.LoadResource(stableOrEra.LogoTexture, typeof(Sprite)) as Sprite;

                if (WrestlerClass.sprite == null)
                {
                    DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(stableOrEra, WrestlerClass);
                }

                break;
            }
        }

        // set the class name, style name, class icon, talent level
        WrestlerItem wrestlerItem = new WrestlerItem(mPoster.WrestlerToRecruit);

        if (WrestlerClassName != null)
        {
            WrestlerClassName.text = wrestlerItem.GetClassName().ToUpper();
            // The colour comes from the first innate card's form, so InnateCards needs at least
            // one element here.
            WrestlerClassName.color = wrestlerItem.InnateCards[0].Form.GetGemColorForText();
        }

        if (WrestlerStyleName != null)
        {
            WrestlerStyleName.text = wrestlerItem.GetSubclassName().ToUpper();
        }

        WrestlerItem item = new WrestlerItem(mPoster.WrestlerToRecruit);

        // set the icon based on main gemtype
        string specificStyle = mPoster.WrestlerToRecruit.SSGroup.SuperstarStyle;

        // Assigned after the stable loop, so it replaces any sprite that loop set directly.
        WrestlerClass.sprite = MisaFen.Singleton<SharedSpritesHolder>.Instance.GetClassIcon(item.GetMainGemType());

        WrestlerTalent.text = item.Talent.ToString();

        if (mPoster.WrestlerToRecruit.InnateCards[0] != null)
        {
            WrestlerTitle.color = mPoster.WrestlerToRecruit.InnateCards[0].GetGemColorForText();
        }

        // The handle is kept so OnClickAdvance can stop the sequence.
        mRecruitTweenSequence = StartCoroutine(RecruitTweenSequences());
    }

    /// <summary>
    /// Needs at least four entries in both ShowTweens and DelayBetweenTweens; the stars run between
    /// the second and third tweens, and the burst starts when the third finishes.
    /// </summary>
    IEnumerator RecruitTweenSequences()
    {
        ShowTweens[0].Play();
        yield return new WaitForSeconds(DelayBetweenTweens[0]);

        ShowTweens[1].Play();
        yield return new WaitForSeconds(DelayBetweenTweens[1]);

        yield return StartCoroutine(StaggerRarityStar());

        ShowTweens[2].PlayWithCallback(PlayBurstAfterRecruit);
        yield return new WaitForSeconds(DelayBetweenTweens[2]);

        ShowTweens[3].Play();
        yield return new WaitForSeconds(DelayBetweenTweens[3]);

        yield return null;
    }

    void PlayBurstAfterRecruit()
    {
        BurstAfterRecruitTween.Play();
    }

    public IEnumerator StaggerRarityStar()
    {
        // One star per rarity level, e.g. rarity 3 spawns three hidden stars.
        int starCount = mPoster.WrestlerToRecruit.Rarity;

        for (int i = 0; i < starCount; ++i)
        {
            GameObject star = mRarityStarRoot.InstantiateAsChild(RarityStarPrefab);
            mStarObjects.Add(star);
            star.SetActive(false);
        }

        // Stars appear left to right 0.3 s apart, so three stars take 0.9 s plus 0.5 s before the
        // sound pitch is reset.
        for (int i = 0; i < mStarObjects.Count; ++i)
        {
            // start from the left
            Transform tr = mStarObjects[i].transform;

            if (null != tr)
            {
                if (i < starCount)
                {
                    RarityStarTileScript controller = tr.GetComponent<RarityStarTileScript>();
                    controller.EvolveTween.Play();
                    tr.gameObject.SetActive(true);

                    LORNETIASoundPlayer.Instance.PlayOneShot(RarityStarSound, true);
                }
                else
                {
                    tr.gameObject.SetActive(false);
                }
            }
             
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(0.5f);

        LORNETIASoundPlayer.Instance.ResetRandomPitch();
    }

    public void OnClickAdvance()
    {
        StopCoroutine(mRecruitTweenSequence);
        OnAnimateAdvance();

        WrestlerRecruitSceneLoader.Instance.GetController().OnClickScreenToDismiss();

        for (int i = 0; i < mStarObjects.Count; ++i)
        {
            GameObject star = mStarObjects[i];
            Destroy(star);
        }
        mStarObjects.Clear();

        if (SceneFlowManager.Instance.InFrontEnd())
        {
            // Music volume is restored only when the flow is in the front end.
            StartCoroutine(GachaSequenceController.Instance.RestoreMusicVolume());
        }
    }

    public void OnAnimateShow()
    {
        for (int i = 0; i < ShowTweens.Length; ++i)
        {
            if (null != ShowTweens[i])
            {
                ShowTweens[i].Play();
            }
        }
    }

    public void OnAnimateAdvance()
    {
        for (int i = 0; i < HideTweens.Length; ++i)
        {
            if (null != HideTweens[i])
            {
                HideTweens[i].Play();
            }
        }
    }

    public void OnTweenFinishCallback()
    {
        
    }

    public bool IsActive()
    {
        return ChildRoot.activeInHierarchy;
    }

    void Start()
    {
        // The back button hooks are added only when both tweens are assigned.
        if (ShowTween && HideTween)
        {
            ShowTween.OnFinished.Add(new EventDelegate(() =>
            {
                // Back is registered when the show tween finishes and removed when the hide tween
                // finishes.
                BackButtonManager.Instance.AddBackCall(OnClickAdvance);
            }));

            HideTween.OnFinished.Add(new EventDelegate(() =>
            {
                BackButtonManager.Instance.RemoveBackCall(OnClickAdvance);
            }));
        }
    }

}
