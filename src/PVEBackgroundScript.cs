/*
 * Places the shared PVE backdrop's top section under a caller-supplied parent and restyles it for
 * a fight card or for the current faction feud. Both populate methods reparent and recentre the
 * top section, then pass four colours to fightCardColorize, which tints the BGColor and
 * AccentColor groups and resets the gradients from colours cached on its first call. Art is loaded
 * on demand with a half-second fade; the feud path skips a load when the image already shows a
 * texture whose name matches the end of the requested one.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class PVEBackgroundScript : MonoBehaviour
{
    public GameObject topSectionRoot;
    public GameObject bottomSectionRoot;

    [Header("ODL Art")]
    public Image OTALogoImage;
    public Image OTAEdge1;
    public Image OTAEdge2;
    public Image skylineImage;
    public Image skylineGenericImage;
    public const string skylinesResourcePath = "UI/Skylines/";

    [Header("Colorize Images / Texts")]
    public GameObject[] BGColor1;
    public GameObject[] BGColor2;
    public GameObject[] AccentColor1;
    public GameObject[] AccentColor2;
    public Image [] LightGradients;
    public Image [] DarkGradients;
    /// <summary>
    /// Original gradient colours, captured on the first fightCardColorize call and never refreshed
    /// afterwards in this class.
    /// </summary>
    private Color[] lightGradientColors;
    private Color[] darkGradientColors;

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// The logo uses BattleHubImageOTA and both edge images use CardHubImageOTA; an image whose
    /// name is empty is hidden, and a null image field is skipped.
    /// </summary>
    public void PopulateBitzBackground(GameObject topRoot, GameObject bottomRoot, FightCard currentFightCard, MapNodeTemplateData mapTemplateData)
    {
        topSectionRoot.transform.SetParent(topRoot.transform);
        // Zeroing the local position puts the section at its new parent's origin instead of the
        // world position that SetParent keeps by default.
        topSectionRoot.GetComponent<RectTransform>().localPosition = Vector3.zero;
        
        fightCardColorize(currentFightCard.Data.PrimaryColor_1, currentFightCard.Data.PrimaryColor_2, currentFightCard.Data.SecondaryColor_1, currentFightCard.Data.SecondaryColor_2);

        if (OTALogoImage != null && !string.IsNullOrEmpty(currentFightCard.Data.BattleHubImageOTA))
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.BattleHubImageOTA, OTALogoImage, null, null, retryOnError: false, true, loadTextureCallbackParam: null, fadeInTime: 0.5f);
            OTALogoImage.gameObject.SetActive(true);
        }
        else if (OTALogoImage != null)
        {
            OTALogoImage.gameObject.SetActive(false);
        }

        if (OTAEdge1 != null)
        {
            if (!string.IsNullOrEmpty(currentFightCard.Data.CardHubImageOTA))
            {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.CardHubImageOTA, OTAEdge1, null, null, retryOnError: false, true, loadTextureCallbackParam: null, fadeInTime: 0.5f);
                OTAEdge1.gameObject.SetActive(true);
            }
            else
            {
                OTAEdge1.gameObject.SetActive(false);
            }
        }

        if (OTAEdge2 != null)
        {
            if (!string.IsNullOrEmpty(currentFightCard.Data.CardHubImageOTA))
            {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.CardHubImageOTA, OTAEdge2, null, null, retryOnError: false, true, loadTextureCallbackParam: null, fadeInTime: 0.5f);
                OTAEdge2.gameObject.SetActive(true);
            }
            else
            {
                OTAEdge2.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unlike the fight-card path, this never hides an image: when an art name is empty or already
    /// matches the displayed texture, that image keeps its current sprite and active state.
    /// </summary>
    public void PopulateFeudBackground(GameObject topRoot, GameObject bottomRoot)
    {
        topSectionRoot.transform.SetParent(topRoot.transform);
        topSectionRoot.GetComponent<RectTransform>().localPosition = Vector3.zero;

        // With no current feud only the top section is placed; colours and art need the feud.
        FactionFeudData factionFeud = FactionFeudManager.Instance.curFactionFeud;
        if (factionFeud == null)
        {
            return;
        }

        fightCardColorize(factionFeud.primaryColor1, factionFeud.primaryColor2, factionFeud.secondaryColor1, factionFeud.secondaryColor2);

        // The name check avoids requesting and fading in again art that the image already shows,
        // for example when the same feud is populated twice.
        if (OTALogoImage != null && factionFeud != null && !string.IsNullOrEmpty(factionFeud.battleHubOTAArt) && CheckIfTextureNamesDifferent(factionFeud.battleHubOTAArt, OTALogoImage.sprite.texture.name))
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(factionFeud.battleHubOTAArt, OTALogoImage, null, null, retryOnError: false, true, loadTextureCallbackParam: null, fadeInTime: 0.5f);
            OTALogoImage.gameObject.SetActive(true);
        }

        // Both edges share backgroundOTAArt, but each is compared with its own current texture, so
        // one may reload while the other does not.
        if (OTAEdge1 != null && !string.IsNullOrEmpty(factionFeud.backgroundOTAArt) && CheckIfTextureNamesDifferent(factionFeud.backgroundOTAArt, OTAEdge1.sprite.texture.name))
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(factionFeud.backgroundOTAArt, OTAEdge1, null, null, retryOnError: false, true, loadTextureCallbackParam: null, fadeInTime: 0.5f);
            OTAEdge1.gameObject.SetActive(true);
        }

        if (OTAEdge2 != null && !string.IsNullOrEmpty(factionFeud.backgroundOTAArt) && CheckIfTextureNamesDifferent(factionFeud.backgroundOTAArt, OTAEdge2.sprite.texture.name))
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(factionFeud.backgroundOTAArt, OTAEdge2, null, null, retryOnError: false, true, loadTextureCallbackParam: null, fadeInTime: 0.5f);
            OTAEdge2.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The gradients are adjusted from the colour they had before the first call, so repeated calls
    /// give the same result.
    /// </summary>
    private void fightCardColorize(Color primaryColor1,Color primaryColor2,Color secondaryColor1, Color secondaryColor2)
    {
        fightCardColorizeArray(BGColor1, primaryColor1);
        fightCardColorizeArray(BGColor2, primaryColor2);
        fightCardColorizeArray(AccentColor1, secondaryColor1);
        fightCardColorizeArray(AccentColor2, secondaryColor2);

        // Because the cache is kept, the modulation below always starts from the captured
        // originals instead of compounding on its own output; the loops index the cache by the
        // current array lengths.
        lightGradientColors = lightGradientColors ?? System.Array.ConvertAll(LightGradients, gradient => gradient.color);
        darkGradientColors = darkGradientColors ?? System.Array.ConvertAll(DarkGradients, gradient => gradient.color);
        for (int i = 0; i < LightGradients.Length; i++)
        {
            // The gradients ignore the four colours passed in; only their cached originals and
            // these fixed factors decide the result.
            LightGradients[i].color = lightGradientColors[i].ModulateLuminanceByPercent(0.666f);
        }
        for (int i = 0; i < DarkGradients.Length; i++)
        {
            DarkGradients[i].color = darkGradientColors[i].ModulateLuminanceByPercent(-0.72f, false);
        }
    }

    /// <summary>
    /// Null entries are skipped; an object with both a LORNETIATextMeshProUGUI and an Image gets
    /// the colour on both.
    /// </summary>
    private void fightCardColorizeArray(GameObject[] array, Color newColor)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == null)
            {
                continue;
            }

            if (array[i].GetComponent<LORNETIATextMeshProUGUI>() != null)
            {
                array[i].GetComponent<LORNETIATextMeshProUGUI>().color = newColor;
            }
            if (array[i].GetComponent<Image>() != null)
            {
                array[i].GetComponent<Image>().color = newColor;
            }
        }
    }

    /// <summary>
    /// Returns false when the shorter name equals the same-length tail of the longer one. Example:
    /// "UI/Feud/Banner" (14 chars) and "Banner" (6) give minLength 6 and paddingLeft1 8, so both
    /// substrings are "Banner" and no reload happens. The comparison is case-sensitive, and an
    /// empty texName2 always yields false.
    /// </summary>
    private bool CheckIfTextureNamesDifferent(string texName1, string texName2)
    {
        int minLength = Mathf.Min(texName1.Length, texName2.Length);

        int paddingLeft1 = texName1.Length - minLength;
        int paddingLeft2 = texName2.Length - minLength;

        string subString1 = texName1.Substring(paddingLeft1, minLength);
        string subString2 = texName2.Substring(paddingLeft2, minLength);

        if (subString1 == subString2)
        {
            return false;
        }

        return true;
    }
}
