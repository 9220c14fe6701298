/*
 * Shows or hides a target object through two tween controllers. isVisible is refreshed from the
 * target's active state only while neither tween is playing. SetVisible uses that value to decide
 * what to do: hiding plays HideTween and deactivates the target when it finishes, and showing
 * plays ShowTween.
 */
using UnityEngine;

public class TweenVisibility: MonoBehaviour {

    [HideInInspector]
    public bool isVisible;
    public GameObject target;
    public UITweenController ShowTween;
    public UITweenController HideTween;

    void Start()
    {
        
    }


    void Update()
    {
        if (target == null) 
        {
            return;
        }
        if (!ShowTween.AnyTweenPlaying() && !HideTween.AnyTweenPlaying())
        {
            isVisible = target.activeSelf;
        }
    }

    public void SetTargetActive(bool isOn)
    {
        target.SetActive(isOn);
    }

    public void SetVisible(bool isOn)
    {
        if (target == null) 
        {
            return;
        }
        
        if (isVisible && !isOn)
        {
            HideTween.PlayWithCallback (new EventDelegate.Callback(HideComplete), true);
        }else if (!isVisible) {
            if (isOn)
            {
                ShowTween.Play();
            }
        }
    }

    private void HideComplete()
    {
        target.SetActive (false);
    }

}
