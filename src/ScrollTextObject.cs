/*
 * Scrolls a line of text sideways forever as a marquee. ResetText stores the string and starts a
 * coroutine, or, when the object is inactive or gets disabled, sets a flag that makes Update start
 * it later. Each pass writes the text twice with invisible spacers, waits a frame for layout, then
 * has iTween slide objTarget linearly, and the iTween completion callback lets the coroutine begin
 * the next pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MisaFen;

public class ScrollTextObject : MonoBehaviour
{
    public float MarqueeSpeedPixelPerSec = 50;
    public GameObject objTarget;
    bool firstTime = true;
    bool mScrollDone;
    /// <summary>
    /// Only y and z of this cached position are reused; x is recalculated each pass from the text
    /// rect width.
    /// </summary>
    Vector3 startInitialPos;
    string mText;
    public LORNETIATextMeshProUGUI objText;
    bool bResetCoRoutine;
    Coroutine ScrollCoRoutine;
    float start_x;
    void Start()
    {
        startInitialPos = new Vector3(objTarget.transform.localPosition.x, objTarget.transform.localPosition.y, objTarget.transform.localPosition.z);
    }
    /// <summary>
    /// Stops any running scroll before starting again, so only one coroutine drives objTarget; if
    /// no text component is set or found here, the call does nothing.
    /// </summary>
    public void ResetText(string _text)
    {
        if (objText == null)
        {
            objText = gameObject.GetComponent<LORNETIATextMeshProUGUI>();
        }
        if (objText != null)
        {
            if (ScrollCoRoutine != null)
            {
                StopCoroutine(ScrollCoRoutine);
            }
            mText = _text;
            if (gameObject.activeInHierarchy)
            {
                ScrollCoRoutine =  StartCoroutine(ScrollTextRoutine());
            }
            else
            {
                bResetCoRoutine = true;
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (bResetCoRoutine)
        {
            ScrollCoRoutine = StartCoroutine(ScrollTextRoutine());
            bResetCoRoutine = false;
        }
    }

    void OnDisable()
    {
        // Unity stops coroutines on deactivation, so Update restarts the loop once active again.
        if (ScrollCoRoutine != null)
        {
            bResetCoRoutine = true;
        }
    }

    public IEnumerator ScrollTextRoutine()
    {
        while (true)
        {
            // Two copies of text plus spacer mean the 25% and 75% points of the full width sit one
            // copy apart, so jumping back from 75% to 25% looks seamless.
            objText.text = mText + "<alpha=#00>____________<alpha=#FF>" + mText + "<alpha=#00>____________<alpha=#FF>";
            // Waits a frame so preferredWidth reflects the newly assigned text.
            yield return null;
            float rectWidth = objText.rectTransform.GetWidth();
            float totalWidth = objText.preferredWidth;

            mScrollDone = false;
            Vector3 startLocalPos = new Vector3(rectWidth, startInitialPos.y, startInitialPos.z);
            Vector3 endLocalPos = new Vector3(startLocalPos.x - totalWidth, startLocalPos.y, startLocalPos.z);

            Vector3 actualEndPos = Vector3.Lerp(startLocalPos, endLocalPos, 0.75f); ;
            if (firstTime)
            {
                objTarget.transform.localPosition = new Vector3(startLocalPos.x, startLocalPos.y, startLocalPos.z);
            }
            else
                objTarget.transform.localPosition = Vector3.Lerp(startLocalPos, endLocalPos, 0.25f);
            // Keeps the same pixel speed on every pass, e.g. width 400 at 50 px/s is 8 s; the
            // first pass covers 75% in 6 s, later passes cover 50% in 4 s.
            float totalTime = (float)totalWidth / MarqueeSpeedPixelPerSec;
            totalTime = firstTime ? totalTime * 0.75f : totalTime * 0.5f;
            Hashtable hash = new Hashtable();
            hash.Add("position", actualEndPos);
            hash.Add("time", totalTime);
            hash.Add("islocal", true);
            hash.Add("easeType", iTween.EaseType.linear);
            // iTween finds the callback by name on this GameObject, so renaming
            // OnCompleteScrollTextiTween stops the loop after the first pass.
            hash.Add("oncomplete", "OnCompleteScrollTextiTween");
            hash.Add("oncompletetarget", this.gameObject);
            iTween.MoveTo(objTarget, hash);

            while (!mScrollDone)
                yield return null;
        }
    }

    void OnCompleteScrollTextiTween()
    {
		RectTransform wrestlerRectTransform = this.GetComponentInParent<RectTransform>();

        firstTime = false;
        mScrollDone = true;
    }
}
