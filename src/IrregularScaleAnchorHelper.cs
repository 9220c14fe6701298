/*
 * Keeps a RectTransform's offsets in proportion to its parent's size. While isEditMode is set,
 * every Update (the editor included, through ExecuteInEditMode) records the current offsets and
 * parent size. In play mode, Start clears the flag, and Update then multiplies the recorded
 * offsets by the ratio of the parent's current width and height to the recorded ones.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class IrregularScaleAnchorHelper : MonoBehaviour
{   
    [Header("Values Set During Edit Mode")]
    public float initialLeft;
    public float initialTop;
    public float initialRight;
    public float initialBottom;

    public RectTransform myRect;
    public RectTransform parentRect;
    public Vector2 initalParentSize;

    [Header("Edit Mode")]
    public bool isEditMode = true;
   
    void Start()
    {   
        if (Application.isPlaying)
        {
            // Clearing the flag freezes the values recorded in the editor, so play mode only
            // rescales them.
            isEditMode = false;
        }
    }
    
    public void SetInitalValues()
    {
        if (myRect == null)
        {
            myRect = GetComponent<RectTransform>();
        }

        if (parentRect == null)
        {
            // Falls back to the direct parent's RectTransform.
            parentRect = transform.parent.GetComponent<RectTransform>();
        }

        initalParentSize = new Vector2(parentRect.GetWidth(), parentRect.GetHeight());

        initialLeft = myRect.offsetMin.x;
        initialTop = myRect.offsetMin.y;
        initialRight = myRect.offsetMax.x;
        initialBottom = myRect.offsetMax.y;
    }

    void Update()
    {
        if (isEditMode)
        {
            SetInitalValues();
        }
        else if (!isEditMode)
        {
            // Example: parent width recorded as 400 and now 800 gives a ratio of 2, so an
            // initialLeft of 10 becomes 20.
            float widthRatio = parentRect.GetWidth() / initalParentSize.x;
            float heightRatio = parentRect.GetHeight() / initalParentSize.y;
            myRect.offsetMin = new Vector2(initialLeft * widthRatio, initialTop * heightRatio);
            myRect.offsetMax = new Vector2(initialRight * widthRatio, initialBottom * heightRatio);
        }
    }
}
