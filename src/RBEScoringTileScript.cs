/*
 * Shows one way of earning event points: a description built from the method's format string, its
 * score, progress toward the completion count, a completed overlay and a go button that follows
 * the method's link. Populate stores the entry, builds a Redirect from the link, fills the texts
 * and progress, then calls RefreshTile. RefreshTile picks the background by method type and
 * decides whether the go button shows. The other presentation methods only play tweens, and
 * ClearBonusPresentation is a coroutine that ends once its tween stops.
 */
using System.Collections;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RBEScoringTileScript : MonoBehaviour
{
    public GameObject staticBGObject;

    public GameObject[] BGImages;

    public GameObject CompletedOverlay;

    public GameObject ProgressObj;
    public GameObject GoButtonObj;

    public LORNETIATextMeshProUGUI DescriptionText;
    public LORNETIATextMeshProUGUI[] ScoreTexts;
    public LORNETIATextMeshProUGUI PointType;

    public Image TileTypeImage;

    public LORNETIATextMeshProUGUI CompletionProgressMax;
    public LORNETIATextMeshProUGUI CompletionProgressCurrent;

    public UITweenController AddProgressionTween;
    public UITweenController AddScoreTween;
    public UITweenController NewBonusTween;
    public UITweenController BonusCompleteTween;
    public UITweenController ClearBonusTween;

    private RBEPointMethodType mType;

    private RBEPointMethodEntry mEntry;

    public RBEPointMethodData PointMethod { get { return mEntry.Data;} }

    private Redirect redirect;

    public void Populate(RBEUser user, RBEPointMethodEntry entry)
    {
        mEntry = entry;
        // The stored link is prefixed with the app's own URI scheme so it parses as a full URI for
        // the redirect.
        redirect = Redirect.CreateFromUri(new System.Uri("whiplash://" + mEntry.Data.LinkUri));
        ProgressObj.SetActive(false);

        string missionTypeLabel;

        // The label is set only when the condition type has an entry, otherwise PointType keeps
        // its previous text.
        if (MissionTileController.MISSION_TYPE_LABELS.TryGetValue(mEntry.Data.ConditionType, out missionTypeLabel))
        {
            PointType.text = missionTypeLabel;
        }


        string complCondDisplay = mEntry.Data.CompletionConditionDisplay;
        string complCount = mEntry.Data.CompletionCount.ToString();
        string complTypeDisplay1 = mEntry.Data.CompletionTypeDisplay1;
        string complTypeDisplay2 = mEntry.Data.CompletionTypeDisplay2;

        // The description format receives the condition display, count and two type displays as
        // placeholders {0} to {3}.
        DescriptionText.text = string.Format(mEntry.Data.PointTypeDescription, complCondDisplay, complCount,
            complTypeDisplay1, complTypeDisplay2);

        foreach (LORNETIATextMeshProUGUI text in ScoreTexts)
        {
            text.text = mEntry.Data.Score.ToString();
        }

        int currentCondProgress = user.GetProgressPoint(entry);

        SetProgressValue(currentCondProgress);

        RefreshTile();
    }

    public void RefreshTile(bool playCompTween = false)
    {
        // The method type indexes two backgrounds, and Abs(type - 1) maps 0 to 1 and 1 to 0, so
        // one is shown and the other hidden; this holds only for type values 0 and 1.
        BGImages[((int)mEntry.MethodType)].SetActive(true);
        BGImages[Mathf.Abs((int) mEntry.MethodType - 1)].SetActive(false);

        bool completed = mEntry.Completed;

        if (playCompTween)
        {
            // While the completion tween plays, the overlay is left to that tween instead of being
            // set directly.
            BonusCompleteTween.Play();
        }
        else
        {
            CompletedOverlay.SetActive(completed);
        }

        string linkUri = mEntry.Data.LinkUri;

        if (completed)
        {
            GoButtonObj.SetActive(false);   
        }
        else if (redirect == null)
        {
            GoButtonObj.SetActive(false);
        }
        else
        {
            // The redirect reports availability through a callback, which then shows or hides the
            // button.
            redirect.IsAvailableForRBE(isAvailable => GoButtonObj.SetActive(isAvailable));
        }
    }

    public void AddPointPresentation(int n)
    {
        AddProgressionTween.Play();
    }

    private void SetProgressValue(int n)
    {
        // The maximum shows only for counts above 1; count 5 with progress 3 shows "3" and "/5",
        // while count 1 shows only the current value.
        bool hasMax = (mEntry.Data.CompletionCount > 1);
        CompletionProgressMax.gameObject.SetActive(hasMax);

        if (hasMax)
        {
            CompletionProgressMax.text = "/" + mEntry.Data.CompletionCount;
        }
        CompletionProgressCurrent.text = n.ToString();
    }

    public void AddScorePresentation(int n, EventDelegate.Callback callback = null)
    {
        // A running score tween is stopped and reset first, so a quick second addition restarts
        // the animation from the beginning.
        if (AddScoreTween.AnyTweenPlaying())
        {
            AddScoreTween.StopAndReset();
        }
        if (callback != null)
        {
            AddScoreTween.PlayWithCallback(callback);
        }
        else
        {
            AddScoreTween.Play();
        }
    }

    public IEnumerator ClearBonusPresentation()
    {
        ClearBonusTween.Play();

        // Yields one frame at a time until the tween ends, so a caller can wait on this coroutine.
        while (ClearBonusTween.AnyTweenPlaying())
        {
            yield return null;
        }
    }

    public void NewBonusPresentation()
    {
        NewBonusTween.Play();
    }

    public void OnClickLink()
    {
        if (redirect != null)    
        {
            redirect.Go(null);
        }
    }
}
