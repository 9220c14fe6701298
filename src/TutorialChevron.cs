/*
 * Animates a tutorial arrow that slides between consecutive targets, looping by restarting its own
 * coroutine after each pass. Setup stores the targets and starting index. MoveChevron fades the
 * chevron in at the previous target, eases it to the current one while leaving echo copies along
 * the path, fades it out and advances the index. StopMove cancels the running pass and hides the
 * chevron, and hiding through SetVisible also deletes the echoes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using UnityEngine.Events;

public class TutorialChevron : MonoBehaviour
{
    public GameObject visiblilityRoot;
    public CanvasGroup mainChevron;
    public GameObject echoTemplate;
    public GameObject echoRoot;

    List<GameObject> tutorialHandSlideTargets;
    List<PZGameGridCell> tutorialGridCells;

    bool needToSetVisible;
    bool visible;

    bool onlyAllowTappingOnFirstGridCell;
    int currDir = 1;
    int targetIndex;

    Coroutine moveCo;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Setup(List<PZGameGridCell> list, bool onlyallowTappingOnFirstGridCell)
    {
        List<GameObject> targets = new List<GameObject>();
        foreach (var tmp in list)
        {
            targets.Add(tmp.gameObject);
        }
        Setup(targets, onlyallowTappingOnFirstGridCell);
    }

    public void Setup(List<GameObject> list, bool onlyallowTappingOnFirstGridCell)
    {
        tutorialHandSlideTargets = list;
        onlyAllowTappingOnFirstGridCell = onlyallowTappingOnFirstGridCell;

        // With first-cell-only tapping the index stays at 1, so every pass runs from target 0 to
        // target 1.
        if (onlyAllowTappingOnFirstGridCell)
        {
            targetIndex = 1;
        }
        else
        {
            targetIndex = 0;
        }

        StartMove();
    }

    public void StartMove()
    {
        StopMove();
        moveCo = StartCoroutine(MoveChevron());
    }

    public void StopMove()
    {
        if (moveCo != null)
            StopCoroutine(moveCo);
        mainChevron.alpha = 0;
    }

    public IEnumerator MoveChevron()
    {
        // The target index wraps to 0 past the end and the previous index wraps to the last
        // target, so after the final target the arrow slides from the last one back to the first.
        int prevIndex = targetIndex - 1;

        if (targetIndex > tutorialHandSlideTargets.Count - 1)
            targetIndex = 0;

        if(prevIndex < 0)
            prevIndex = tutorialHandSlideTargets.Count - 1;

        // Fewer than two targets leave nothing to slide between, so the chevron is hidden and no
        // new pass starts.
        if(tutorialHandSlideTargets.Count < 2)
        {
            StopMove();
            yield break;
        }

        Vector3 startPos = tutorialHandSlideTargets[prevIndex].transform.position;
        Vector3 endPos = tutorialHandSlideTargets[targetIndex].transform.position;

        Vector2 delta = new Vector2(endPos.x, endPos.y) - new Vector2(startPos.x, startPos.y);
        // The chevron is rotated to face along the slide; a target straight above the start gives
        // 90 degrees.
        var newRadian = Mathf.Atan2(delta.y, delta.x);
        var newAngle = newRadian * Mathf.Rad2Deg;

        mainChevron.transform.localRotation = Quaternion.Euler(new Vector3(0,0,newAngle));
        mainChevron.transform.position = startPos;

        float timePassed = 0f;
        float timeTotal = 0.333f;

        while (timePassed < timeTotal)
        {
            // Unscaled time keeps the animation running even when the game's time scale is 0.
            timePassed += Time.unscaledDeltaTime;
            var pct = timePassed / timeTotal;
            mainChevron.alpha = pct;
            yield return 0;
        }

        mainChevron.alpha = 1;

        timePassed = 0f;
        timeTotal = 0.666f;
        var amtMovedMax = 22f;
        var amtMoved = amtMovedMax;
        Vector3 lastPos = mainChevron.transform.localPosition;
        while (timePassed < timeTotal)
        {
            timePassed += Time.unscaledDeltaTime;
            var pct = timePassed / timeTotal;
            var x = timePassed;
            var d = timeTotal;

            // Quadratic ease-in-out over 0.666 s: a quarter of the way (x 0.5) gives 0.125,
            // halfway gives 0.5, and three quarters gives 0.875.
            x /= d / 2;

            if (x < 1)
            {
                pct = 0.5f * x * x;
            }
            else
            {
                x--;
                pct = -0.5f * (x * (x - 2) - 1);
            }

            var a = mainChevron.transform.localPosition;
            // dist is the horizontal plus vertical distance moved since the previous frame;
            // because amtMoved starts at 22, the first frame drops an echo at the start and then
            // one appears about every 22 local units.
            var dist = Mathf.Max(a.x, lastPos.x) - Mathf.Min(mainChevron.transform.localPosition.x, lastPos.x) +  (Mathf.Max(mainChevron.transform.localPosition.y, lastPos.y) - Mathf.Min(mainChevron.transform.localPosition.y, lastPos.y));
            lastPos = mainChevron.transform.localPosition;
            amtMoved += dist;

            if(amtMoved >= amtMovedMax)
            {
                amtMoved = 0;
                var echo = echoRoot.InstantiateAsChild(echoTemplate);
                echo.SetActive(true);
                echo.transform.position = mainChevron.transform.position;
                echo.transform.localRotation = mainChevron.transform.localRotation;
            }

            mainChevron.transform.position = Vector3.Lerp(startPos, endPos, pct);
            yield return 0;
        }

        // just in case
        mainChevron.transform.position = endPos;

        timePassed = 0f;
        timeTotal = 0.333f;
        while (timePassed < timeTotal)
        {
            timePassed += Time.unscaledDeltaTime;
            var pct = timePassed / timeTotal;
            mainChevron.alpha = 1 - pct;
            yield return 0;
        }

        mainChevron.alpha = 0;

        if (!onlyAllowTappingOnFirstGridCell)
        {
            targetIndex++;
        }

        // Restarting instead of looping inside the coroutine reruns the index wrapping for the
        // next pass.
        StartMove();
    }

    public void SetVisible(bool v)
    {
        // Showing is postponed while a puzzle exists and is not in the Play state; the request is
        // only recorded in the two flags.
        if (PZGame.Instance != null && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play && v == true)
        {
            needToSetVisible = true;
            this.visible = v;
            return;
        }
        else
        {
            DoSetVisible(v);
        }
    }

    void DoSetVisible(bool v)
    {
        if (visiblilityRoot != null)
        {
            visiblilityRoot.SetActive(v);
        }
        needToSetVisible = false;

        if (!v)
        {
            StopMove();
            // Hiding also removes all echo copies so none remain when shown again.
            echoRoot.transform.DestroyAllChildren();
        }
    }
}
