/*
 * A MonoBehaviour holding a preview group's spawn point, camera, texture, light, canvas group and
 * intro/outro tweens, plus a serializable panel that bundles the preview objects, text fields and
 * star objects. The behaviour marks itself as main-menu-owned at Start and lets callers toggle
 * whether its canvas group ignores ancestor groups; the panel turns its star objects on or off,
 * optionally re-skinning them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SSPreviewActorGroupScript : MonoBehaviour
{
    public GameObject spawn_point;
    public GameObject panel_camera;
    public GameObject texture_object;
    public GameObject light_object;
    public CanvasGroup canvas;
    public UITweenController introTween;
    public UITweenController outroTween;

    public bool inMainMenu = false;

    void Start()
    {
        // The flag is decided once, by exact comparison with the direct parent's object name, so a
        // renamed parent leaves inMainMenu false.
        if (transform.parent.gameObject.name == "UI_FrontEnd_MainMenu")
        {
            inMainMenu = true;
        }
    }

    void Update()
    {

    }

    public void SetIgnoreParentFlag(bool _tf)
    {
        // Does nothing when no canvas group is assigned; when true, Unity stops ancestor
        // CanvasGroups from affecting this group's alpha and interaction.
        if (canvas != null)
        {
            canvas.ignoreParentGroups = _tf;
        }
    }
}

[System.Serializable]
public class SSPreviewPanel
{
    public GameObject spawn_point;
    public GameObject panel_camera;
    public GameObject texture_object;

    public Image character_texture;

    public GameObject actor_group;
    public LORNETIATextMeshProUGUI sales_text_1;
    public LORNETIATextMeshProUGUI sales_text_2;
    public LORNETIATextMeshProUGUI sales_text_3;
    public LORNETIATextMeshProUGUI ss_name;
    public LORNETIATextMeshProUGUI ss_nickname;
    public LORNETIATextMeshProUGUI ss_talent;
    public GameObject[] ss_stars;
    public Image[] ss_class_colored_sprites;
    public GameObject salesRoot;

    public void DisplayStars(bool show = false, int count = -1, Sprite star_image = null)
    {
        // Negative count means all stars, and counts above the array size are clamped: with 5
        // stars, -1 gives 5, 3 gives 3, and 8 gives 5. Stars past that count are left untouched.
        int length = count >= 0 ? count : ss_stars.Length; 
        if (length > ss_stars.Length) length = ss_stars.Length;

        for (int i = 0; i < length; i++)
        {
            ss_stars[i].SetActive(show);

            // Sprites change only while showing, so hiding keeps whatever sprite was set before.
            if (show && star_image != null)
            {
                var img = ss_stars[i].GetComponent<Image>();
                if (img != null) img.sprite = star_image;
            }
        }
    }
}
