using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class allows you to describe empty spacing around a scroll element to perform proper centering.
/// Attach the spacer to a newly made GameObject that acts as a spacer with a preferred height and width you would
/// like to appear as padding.
/// </summary>
public class ScrollRectCenterSpacer : MonoBehaviour {


    /// <summary>
    /// This must be assigned, since Update reads it every frame.
    /// </summary>
    public ScrollRect scrollRect;
    LayoutElement layoutElement;

    private void Start()
    {
        layoutElement = gameObject.GetComponent<LayoutElement>();
        if (layoutElement == null)
        {
           layoutElement = gameObject.AddComponent<LayoutElement>();
        }
    }
    private void Update()
    {
        bool showVertical = (scrollRect.vertical && !scrollRect.horizontal);
        bool showHorizontal = (!scrollRect.vertical && scrollRect.horizontal);

        if (showHorizontal)
        {
            // The spacer's own current padding is taken off the content size so that it is not
            // counted as content. For a viewport of 800 and content of 600 that includes 50
            // padding, content is 550 and padding becomes (800 - 550) / 2 = 125.
            float tempConstraint = layoutElement.minWidth;
            float scrollWidth = scrollRect.viewport.GetComponent<RectTransform>().GetWidth();
            float contentWidth = scrollRect.content.GetComponent<RectTransform>().GetWidth() - (tempConstraint);

            if (scrollWidth > contentWidth)
            {
                layoutElement.minWidth = (( scrollWidth - contentWidth )/2);
            }else{
                layoutElement.minWidth = 0;                
            }
            
        }else if (showVertical) {

            float tempConstraint = layoutElement.minHeight;
            float scrollHeight = scrollRect.viewport.GetComponent<RectTransform>().GetHeight();
            float contentHeight = scrollRect.content.GetComponent<RectTransform>().GetHeight() - (tempConstraint);

            if (scrollHeight > contentHeight)
            {
                layoutElement.minHeight = ((scrollHeight - contentHeight) / 2);
            }else{
                layoutElement.minHeight = 0;                
            }
        }else{
            layoutElement.minWidth = 0;
            layoutElement.minHeight = 0;
        }
    }
}
