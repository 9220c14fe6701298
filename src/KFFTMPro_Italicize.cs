/*
 * Slants the text of a LORNETIATextMeshProUGUI by shifting two vertices of each visible character
 * quad along x. Update also runs in the editor. It compares the text, italicAmt and font size with
 * the last values seen and calls Italicize only when one of them differs. Italicize first forces a
 * mesh rebuild, so the shift is applied to freshly generated vertices.
 */
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
public class KFFTMPro_Italicize : MonoBehaviour {
    public float italicAmt	   = 1.0f;

    private LORNETIATextMeshProUGUI tmp;
    private float mPrevFontSize;
    private float mPrevItalicAmt;
    private string mPrevText;
	
	void Start () {

	}
	
	void Update () {
        if (tmp == null)
        {
            tmp = gameObject.GetComponent<LORNETIATextMeshProUGUI>();
        }

        // Stores the new values before Italicize runs, so the next frame does not repeat the work.
        bool haveTextPropertiesChanged = ((tmp.text != mPrevText || italicAmt != mPrevItalicAmt) || (tmp.fontSize != mPrevFontSize)) ? true : false;
        if (haveTextPropertiesChanged == true)
        {
            mPrevText = tmp.text;
            mPrevItalicAmt = italicAmt;
            mPrevFontSize = tmp.fontSize;

            Italicize();
        }
    }

    void Italicize()
    {
        tmp.havePropertiesChanged = true;
        tmp.ForceMeshUpdate();

        TMP_TextInfo textInfo = tmp.textInfo;
        int characterCount = textInfo.characterCount;
        Vector3[] vertices;
        
        // The shift grows with font size: italicAmt 0.2 at size 40 moves the vertices 8 units.
        float italic = italicAmt * tmp.fontSize;
        Vector3 offsetVec = new Vector3(italic, 0, 0);
        
        // Loop through all characters
        for (int i = 0; i < characterCount; ++i)
        {
            if (!textInfo.characterInfo[i].isVisible)
                continue;
            int vIdx = textInfo.characterInfo[i].vertexIndex;
            // Characters can belong to different materials, so the vertex array comes from that
            // character's own mesh.
            int rIdx = textInfo.characterInfo[i].materialReferenceIndex;
            vertices = textInfo.meshInfo[rIdx].vertices;

            // move 2 bottom postions of each quad.  So send vertIdx+1, &  vertIdx+2
            vertices[vIdx + 1] += offsetVec;
            vertices[vIdx + 2] += offsetVec;

            // Sends the edited vertices to the rendered mesh. This sits inside the loop, so it
            // runs once per visible character.
            tmp.UpdateVertexData();
        }
    }
}
