/*
 * Each Update sets the sibling LayoutElement's preferred height and width to rect's computed
 * preferred size, capped at maxHeight and maxWidth. A negative maximum leaves that axis untouched.
 * Example: preferred height 300 with maxHeight 200 gives 200.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class LayoutElementOverride : MonoBehaviour
{
    public RectTransform rect;

    private LayoutElement layoutElement;

    public float maxHeight = -1;
    public float maxWidth = -1;

    // Start is called before the first frame update
    void Start()
    {
        layoutElement = GetComponent<LayoutElement>();
    }

    // Update is called once per frame
    void Update()
    {
        if (rect == null)
        {
            return;
        }

        if (maxHeight >= 0)
        {
            float preferredHeight = LayoutUtility.GetPreferredHeight(rect);
            layoutElement.preferredHeight = Mathf.Min(preferredHeight, maxHeight);
        }

        if (maxWidth >= 0)
        {
            float preferredWidth = LayoutUtility.GetPreferredWidth(rect);
            layoutElement.preferredWidth = Mathf.Min(preferredWidth, maxWidth);
        }
    }
}
