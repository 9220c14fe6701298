/*
 * Drives one promotion star slot by switching among an empty star, a filled star and a filled rays
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivatePromoteStar : MonoBehaviour
{
    [SerializeField]
    private GameObject emptyStar;

    [SerializeField]
    private GameObject filledStar;

    [SerializeField]
    private Image filledRays;

    // Use this for initialization
    void Start ()
    {

	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    public GameObject GetFilledStar()
    {
        return filledStar;
    }

    /// <summary>
    /// lastFilled overrides filled: (true, true) shows only the rays, (true, false) only the filled
    /// star, and (false, false) only the empty star; index does not affect the result.
    /// </summary>
    public void SetStar(bool filled, bool lastFilled, int index)
    {
        emptyStar.SetActive(!filled);
        filledStar.SetActive(filled && !lastFilled);
        filledRays.gameObject.SetActive(lastFilled);
    }
}
