/*
 * Turns a horizontal ScrollRect into a snapping pager with one pip per active page. Init counts
 * the active child pages, jumps to the start page and rebuilds the pip pool. Dragging cancels any
 * snap tween and moves the highlighted pip, and releasing snaps to a whole page with an iTween
 * value tween.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class BattleCharInfoPopupScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    [SerializeField]
    private Transform scrollPipGrid;

    [SerializeField]
    private GameObject scrollPip;
    
    private ScrollRect scrollRect;

    private int currentPageIndex = 0;
    
    /// <summary>
    /// Only active children count as pages; this is recalculated on each Init.
    /// </summary>
    private int pageCount = -1;

    [SerializeField]
    float scrollSnapTime = 0.25f;

    private List<BattleCharInfoPopupPip> pips = new List<BattleCharInfoPopupPip>();

    public void Awake()
    {
        scrollRect = this.GetComponent<ScrollRect>();
    }

    // specificy which page to show the player first
    public void Init(int startPage = 0)
    {
        CancelTween();
        // Resets the scroll to the start before the page count and target position are worked out.
        OnSnapUpdate(0);

        CalculatePageCount();

        // slight range validation

        currentPageIndex = Mathf.Clamp(startPage, 0, pageCount - 1);

        if (scrollRect != null)
        {
            scrollRect.horizontalNormalizedPosition = pageCount > 1 ? (float)currentPageIndex / (pageCount - 1) : 0f;
        }

        if (scrollPipGrid != null)
        {
            for (int i = 0; i < pageCount; i++)
            {
                BattleCharInfoPopupPip pipScript;
                if (i >= pips.Count)
                {
                    GameObject pipObj = scrollPipGrid.InstantiateAsChild(scrollPip);
                    pipObj.SetActive(true);
                    pipScript = pipObj.GetComponent<BattleCharInfoPopupPip>();
                    pips.Add(pipScript);
                }
                else
                {
                    pipScript = pips[i];
                }
                pipScript.Populate(i == currentPageIndex);
            }

            // Extra pips are removed from the end, in reverse, so indices stay valid.
            for (int i = pips.Count - 1; i >= pageCount; i--)
            {
                var pipScript = pips[i];
                Destroy(pipScript.gameObject);
                pips.RemoveAt(i);
            }
        }
    }

    public void OnBeginDrag(PointerEventData data)
    {
        CancelTween();
    }

    public void OnDrag(PointerEventData data)
    {
        var pos = GetScrollIndex();

        UpdateScrollPips(pos);
    }

    public void OnEndDrag(PointerEventData data)
    {
        SnapPosition();
    }

    /// <summary>
    /// Converts the normalized scroll into a page position: 0.5 across 4 pages gives 1.5.
    /// </summary>
    private float GetScrollIndex()
    {
        var pos = scrollRect.horizontalNormalizedPosition * (pageCount - 1);

        return pos;
    }

    private void SnapPosition()
    {
        if (scrollRect == null || pageCount < 1)
        {
            return;
        }
        
        var normalizedPosition = scrollRect.horizontalNormalizedPosition;
        // check for overdrag early so we dont have to recalculate stuff when youre bouncing
        if (normalizedPosition < 0 || normalizedPosition > 1)
        {
            return;
        }

        var pos = GetScrollIndex();
        // deside which way to move depending on the velocity
        // little bit extra ease for scrolling specifically with the keyboard/controller/mouse
        if (scrollRect.velocity.x > 0)
        {
            pos = Mathf.Floor(pos);
        }
        else if (scrollRect.velocity.x < 0)
        {
            pos = Mathf.Ceil(pos);
        }
        else
        {
            pos = Mathf.Round(pos);
        }
        
        // ease to position
        scrollRect.velocity = Vector2.zero; // cancel any velocity

        UpdateScrollPips(pos);
        
        // With one page the only position is 0.
        var end = pageCount > 1 ? pos / (pageCount - 1) : 0f;

        if (scrollSnapTime <= 0)
        {
            scrollRect.horizontalNormalizedPosition = end;
        }
        else
        {
            // iTween calls OnSnapUpdate by name each frame, so renaming that method stops the snap
            // from moving.
            iTween.ValueTo(gameObject, iTween.Hash("from", normalizedPosition, "to", end, "time", scrollSnapTime, "onupdate", "OnSnapUpdate", "easeType", iTween.EaseType.easeOutCirc));
        }
    }

    private void CancelTween()
    {
        iTween.Stop(gameObject);
    }

    private void OnSnapUpdate(float value)
    {
        scrollRect.horizontalNormalizedPosition = value;
    }

    private void CalculatePageCount()
    {
        pageCount = scrollRect.transform.childCount;
        for (int i = pageCount - 1; i >= 0; i--)
        {
            if (!scrollRect.transform.GetChild(i).gameObject.activeSelf)
            {
                --pageCount;
            }
        }
    }

    private void UpdateScrollPips(float position)
    {
        if (pips.Count <= 0)
        {
            return;
        }

        // Clamped to the pip range, so 2.6 with 3 pips lights pip 2; only the two pips that change
        // are updated.
        var closePage = Mathf.Max(0, Mathf.Min(pips.Count - 1, Mathf.RoundToInt(position)));

        if (currentPageIndex != closePage)
        {
            pips[currentPageIndex].Populate(false);
            currentPageIndex = closePage;
            pips[currentPageIndex].Populate(true);
        }
    }
}
